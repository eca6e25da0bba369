/*
 * Describes one field of an export as a data object read and written through System.Text.Json.
 * Each attribute fixes the JSON key independently of the C# property name, and SubFields nests
 * further fields of the same type to form a tree.
 */
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtExportField
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("tableColumnName")]
        public string TableColumnName { get; set; }

        [JsonPropertyName("expression")]
        public string Expression { get; set; }

        [JsonPropertyName("dmsField")]
        public string DMSField { get; set; }

        [JsonPropertyName("dmsSubField")]
        public string DMSSubField { get; set; }

        [JsonPropertyName("optional")]
        public bool Optional { get; set; }

        [JsonPropertyName("canBeExpression")]
        public bool CanBeExpression { get; set; }

        [JsonPropertyName("canBeRef")]
        public bool CanBeRef { get; set; }

        [JsonPropertyName("isDynamicField")]
        public bool IsDynamicField { get; set; }

        [JsonPropertyName("canBeSystemField")]
        public bool CanBeSystemField { get; set; }

        /// <summary>
        /// Nullable, so a missing or null dataType key leaves no type set instead of the enum's
        /// default value.
        /// </summary>
        [JsonPropertyName("dataType")]
        public ERPDataType? DataType { get; set; }

        /// <summary>
        /// Holds child fields of this same type, so the structure can be walked recursively. It is
        /// null, not empty, when the key is absent from the JSON.
        /// </summary>
        [JsonPropertyName("subFields")]
        public MgmtExportField[] SubFields { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this field is shown in the dialog.
        /// </summary>
        [JsonPropertyName("showInDialog")]
        public bool ShowInDialog { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this field is a group.
        /// </summary>
        [JsonPropertyName("isGroup")]
        public bool IsGroup { get; set; }
    }
}
