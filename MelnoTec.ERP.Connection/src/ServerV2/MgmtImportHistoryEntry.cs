/*
 * Records one import of a package version, as listed in MgmtImportInformation.History.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of MgmtImportHistoryEntry: one imported version.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtImportHistoryEntry
    {
        /// <summary>
        /// Not nullable, so an entry sent without timestamp gets DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Zero if version is absent.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; }
        [JsonPropertyName("importedBy")]
        public string ImportedBy { get; set; }
    }
}
