using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of MgmtExportHistoryEntry: one export version with its dependencies.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtExportHistoryEntry
    {
        /// <summary>
        /// A trailing Z in the JSON gives DateTimeKind.Utc; no offset gives Unspecified.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }
        [JsonPropertyName("version")]
        public int Version { get; set; }
        [JsonPropertyName("createdBy")]
        public string CreatedBy { get; set; }
        [JsonPropertyName("changelog")]
        public string Changelog { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// Null when the JSON omits it.
        /// </summary>
        [JsonPropertyName("dependencies")]
        public MgmtExportDependency[] Dependencies { get; set; }
    }
}
