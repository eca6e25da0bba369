using System;
using System.Text.Json.Serialization;


namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Represents an export configuration for a mapping table including field definitions, version, and post-operation scripts.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtExportConfiguration
    {
        /// <summary>
        /// Gets or sets the internal technical name of the export configuration.
        /// </summary>
        [JsonPropertyName("internalName")]
        public string InternalName { get; set; }

        /// <summary>
        /// Gets or sets the display name shown to users in the UI.
        /// </summary>
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the export type identifier.
        /// </summary>
        [JsonPropertyName("exportTypeId")]
        public string ExportTypeId { get; set; }

        /// <summary>
        /// Gets or sets the version number of this export configuration.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this configuration supports multiple export operations.
        /// </summary>
        [JsonPropertyName("multiExport")]
        public bool MultiExport { get; set; }

        /// <summary>
        /// Gets or sets the additional configuration data in JSON format.
        /// </summary>
        [JsonPropertyName("additioanlConfigJson")]
        public string AdditioanlConfigJson { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this configuration is active.
        /// </summary>
        [JsonPropertyName("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the expression evaluated to determine whether this configuration is active.
        /// </summary>
        [JsonPropertyName("isActiveExpression")]
        public string IsActiveExpression { get; set; }

        /// <summary>
        /// Gets or sets the list of fields (column mappings) for this export configuration.
        /// </summary>
        [JsonPropertyName("fields")]
        public MgmtExportField[] Fields { get; set; }

        /// <summary>
        /// Gets or sets the name of the icon displayed for this export configuration.
        /// </summary>
        [JsonPropertyName("iconName")]
        public string IconName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this export configuration is read-only.
        /// </summary>
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the display name for the root node in exports.
        /// </summary>
        [JsonPropertyName("rootDisplayName")]
        public string RootDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the list of tables referenced by this export configuration.
        /// </summary>
        [JsonPropertyName("tables")]
        public MgmtExportTable[] Tables { get; set; }

        /// <summary>
        /// Gets or sets the version number of the export configuration.
        /// </summary>
        [JsonPropertyName("configurationVersion")]
        public int ConfigurationVersion { get; set; }

        /// <summary>
        /// Gets or sets the post-operation of this export configuration.
        /// </summary>
        [JsonPropertyName("postOperation")]
        public string PostOperation { get; set; }

        /// <summary>
        /// Gets or sets the custom data processing function.
        /// </summary>
        [JsonPropertyName("dataProcessingFunction")]
        public string DataProcessingFunction { get; set; }
    }
}
