/*
 * Describes one column of a mapping table as a System.Text.Json data object. This includes an
 * optional reference to another table or interface, its data and storage types, per-column
 * configuration entries, expression error details and DMS permissions.
 */
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Represents a column that is part of an ERP mapping table.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtTableColumn
    {
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }

        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Both reference ids are nullable, so a column whose JSON lacks these keys gets null. Test
        /// HasValue before using either id.
        /// </summary>
        [JsonPropertyName("referencedTableId")]
        public int? ReferencedTableId { get; set; }

        [JsonPropertyName("referencedInterfaceId")]
        public int? ReferencedInterfaceId { get; set; }

        /// <summary>
        /// The referenced names are plain strings stored next to the ids. Nothing in this type
        /// keeps them in step with ReferencedTableId or ReferencedInterfaceId.
        /// </summary>
        [JsonPropertyName("referencedTableName")]
        public string ReferencedTableName { get; set; }

        [JsonPropertyName("referencedTableDisplayName")]
        public string ReferencedTableDisplayName { get; set; }

        [JsonPropertyName("referencedColumnName")]
        public string ReferencedColumnName { get; set; }

        [JsonPropertyName("referencedColumnDisplayName")]
        public string ReferencedColumnDisplayName { get; set; }

        [JsonPropertyName("columnName")]
        public string ColumnName { get; set; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("type")]
        public ERPDataType Type { get; set; }

        [JsonPropertyName("storageType")]
        public ERPStorageType StorageType { get; set; }

        [JsonPropertyName("referenceName")]
        public string ReferenceName { get; set; }

        [JsonPropertyName("configuration")]
        public MgmtTableColumnConfiguration[] Configuration { get; set; }

        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }

        [JsonPropertyName("isSystemField")]
        public bool IsSystemField { get; set; }

        [JsonPropertyName("expressionError")]
        public MgmtColumnExpressionError ExpressionError { get; set; }

        [JsonPropertyName("archivable")]
        public bool Archivable { get; set; }

        /// <summary>
        /// The JSON key is isTranslatable as set by the attribute, so the differently spelled
        /// property name has no effect on serialization.
        /// </summary>
        [JsonPropertyName("isTranslatable")]
        public bool IsTranslateable { get; set; }

        /// <summary>
        /// Null rather than empty when the dmsPermissions key is absent.
        /// </summary>
        [JsonPropertyName("dmsPermissions")]
        public MgmtDMSPermissionConfig[] DMSPermissions { get; set; }
    }
}
