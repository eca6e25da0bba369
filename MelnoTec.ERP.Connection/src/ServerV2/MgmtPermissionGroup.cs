using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of MgmtPermissionGroup: a permission group of the designer.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtPermissionGroup
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("rules")]
        public MgmtPermissionRule[] Rules { get; set; }
        /// <summary>
        /// Null when the JSON has no table id; the columns are ids as well, not objects.
        /// </summary>
        [JsonPropertyName("tableId")]
        public int? TableId { get; set; }
        [JsonPropertyName("tableColumns")]
        public int[] TableColumns { get; set; }
        [JsonPropertyName("objects")]
        public ERPCredObject[] Objects { get; set; }
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
    }
}
