using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ConfPermissionGroup: a named group of permission rules with its table, columns and objects.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfPermissionGroup
    {
        /// <summary>
        /// JsonPropertyName fixes each wire name, so renaming a property here leaves the JSON
        /// unchanged.
        /// </summary>
        [JsonPropertyName("id")]
        public int Id { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("rules")]
        public ConfPermissionRule[] Rules { get; set; }
        /// <summary>
        /// Carries the table and its columns as objects, where MgmtPermissionGroup sends only their
        /// ids.
        /// </summary>
        [JsonPropertyName("table")]
        public ConfTable Table { get; set; }
        [JsonPropertyName("tableColumns")]
        public ConfTableColumn[] TableColumns { get; set; }
        [JsonPropertyName("objects")]
        public ERPCredObject[] Objects { get; set; }
        [JsonPropertyName("managementGroup")]
        public bool ManagementGroup { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("state")]
        public ConfChangeState State { get; set; }
    }
}
