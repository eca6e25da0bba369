using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Contains the status and history information of an export package.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtExportInformation
    {
        /// <summary>
        /// Gets or sets the unique identifier of the export package.
        /// </summary>
        [JsonPropertyName("exportID")]
        public string ExportID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the export package has been modified.
        /// </summary>
        [JsonPropertyName("hasChanged")]
        public bool HasChanged { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the export package is locked.
        /// </summary>
        [JsonPropertyName("isLocked")]
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether permissions are kept.
        /// </summary>
        [JsonPropertyName("keepPermission")]
        public bool KeepPermission { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the export includes data records.
        /// </summary>
        [JsonPropertyName("withData")]
        public bool WithData { get; set; }

        /// <summary>
        /// Gets the history of export operations for this package.
        /// </summary>
        [JsonPropertyName("history")]
        public MgmtExportHistoryEntry[] History { get; set; }

        /// <summary>
        /// Gets or sets the suggested root directory for the export.
        /// </summary>
        [JsonPropertyName("rootDirSuggestion")]
        public string RootDirSuggestion { get; set; }
    }
}
