using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Contains the status, history, and version information of an imported package.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtImportInformation
    {
        /// <summary>
        /// Gets or sets the unique identifier of the export package.
        /// </summary>
        [JsonPropertyName("exportID")]
        public string ExportID { get; set; }

        /// <summary>
        /// Gets or sets the package name.
        /// </summary>
        [JsonPropertyName("packageName")]
        public string PackageName { get; set; }

        /// <summary>
        /// Gets or sets the version number of the package.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the import operation.
        /// </summary>
        [JsonPropertyName("importId")]
        public string ImportId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the package is read-only.
        /// </summary>
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the package is locked.
        /// </summary>
        [JsonPropertyName("isLocked")]
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets the history of import operations for this package.
        /// </summary>
        [JsonPropertyName("history")]
        public MgmtImportHistoryEntry[] History { get; set; }

        /// <summary>
        /// Gets the prerequisite export packages of this package.
        /// </summary>
        [JsonPropertyName("dependencies")]
        public MgmtExportDependency[] Dependencies { get; set; }
    }
}
