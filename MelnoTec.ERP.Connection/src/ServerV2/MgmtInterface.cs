using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Represents an ERP interface (import/export target) with its fields, filters, and mapping configuration.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtInterface
    {
        /// <summary>
        /// Gets or sets the unique identifier of the interface.
        /// </summary>
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the ID of the parent application this interface belongs to.
        /// </summary>
        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the internal technical name of the interface.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display name shown to users in the UI.
        /// </summary>
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the type of this interface.
        /// </summary>
        [JsonPropertyName("type")]
        public MgmtInterfaceType Type { get; set; }

        /// <summary>
        /// Gets or sets the ID of the mapping table.
        /// </summary>
        [JsonPropertyName("mappingTableId")]
        public int? MappingTableId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the mapping table column.
        /// </summary>
        [JsonPropertyName("mappingTableColumnId")]
        public int? MappingTableColumnId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the mapping view group.
        /// </summary>
        [JsonPropertyName("mappingViewGroupId")]
        public int? MappingViewGroupId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this interface is mandatory.
        /// </summary>
        [JsonPropertyName("mandatory")]
        public bool Mandatory { get; set; }

        /// <summary>
        /// Gets or sets the fields exposed by this interface.
        /// </summary>
        [JsonPropertyName("fields")]
        public MgmtInterfaceField[] Fields { get; set; }

        /// <summary>
        /// Gets or sets the change state of this interface.
        /// </summary>
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this interface is read-only.
        /// </summary>
        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the extended JSON configuration for interface-specific options.
        /// </summary>
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the referencing column information when this interface is linked from a mapping column.
        /// </summary>
        [JsonPropertyName("referencingColumn")]
        public MgmtTableColumnWithTable ReferencingColumn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this interface has configuration errors.
        /// </summary>
        [JsonPropertyName("hasError")]
        public bool HasError { get; set; }

        /// <summary>
        /// Gets or sets the nullable timestamp.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the inline mapping definition bound to the interface.
        /// </summary>
        [JsonPropertyName("interfaceMapping")]
        public MgmtInterfaceMapping InterfaceMapping { get; set; }
    }
}
