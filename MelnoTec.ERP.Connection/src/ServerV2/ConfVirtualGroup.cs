using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ConfVirtualGroup: a named group of credential objects.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfVirtualGroup
    {
        [JsonPropertyName("id")]
        public int Id { get; set; }
        [JsonPropertyName("state")]
        public ConfChangeState State { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// Kept as raw text; this class does not parse it.
        /// </summary>
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }
        /// <summary>
        /// Null, not empty, when the JSON has no members property.
        /// </summary>
        [JsonPropertyName("members")]
        public ConfVirtualGroupMember[] Members { get; set; }
    }
}
