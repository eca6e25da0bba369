using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Represents a single field (property) exposed by an ERP interface.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtInterfaceField
    {
        /// <summary>
        /// Gets or sets the unique identifier of the field.
        /// </summary>
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the technical field name.
        /// </summary>
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the display name shown to users in the UI.
        /// </summary>
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the optional human-readable description of the field.
        /// </summary>
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this field is mandatory.
        /// </summary>
        [JsonPropertyName("mandatory")]
        public bool Mandatory { get; set; }

        /// <summary>
        /// Gets or sets the ERP data type of the field.
        /// </summary>
        [JsonPropertyName("type")]
        public ERPDataType Type { get; set; }

        /// <summary>
        /// Gets or sets the ERP storage type of the field.
        /// </summary>
        [JsonPropertyName("storageType")]
        public ERPStorageType StorageType { get; set; }

        /// <summary>
        /// Gets or sets the mapping type that defines how the field value is resolved.
        /// </summary>
        [JsonPropertyName("mappingType")]
        public MgmtInterfaceFieldMappingType MappingType { get; set; }

        /// <summary>
        /// Gets or sets the mapping definition used by the selected <see cref="MappingType"/>.
        /// </summary>
        [JsonPropertyName("mapping")]
        public string Mapping { get; set; }

        /// <summary>
        /// Gets or sets an optional extended JSON configuration for the field.
        /// </summary>
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this field is a system field.
        /// </summary>
        [JsonPropertyName("isSystemField")]
        public bool IsSystemField { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this field is read-only.
        /// </summary>
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the change state of this field.
        /// </summary>
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }
    }
}
