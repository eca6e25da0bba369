using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Represents a prerequisite export package.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtExportDependency
    {
        /// <summary>
        /// Gets or sets the name of the required package.
        /// </summary>
        [JsonPropertyName("packageName")]
        public string PackageName { get; set; }

        /// <summary>
        /// Gets or sets the required version of the package.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the required export ID of the package.
        /// </summary>
        [JsonPropertyName("exportID")]
        public string ExportID { get; set; }
    }
}
