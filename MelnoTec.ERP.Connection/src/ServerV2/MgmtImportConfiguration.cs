/*
 * Carries the settings of one import as a System.Text.Json data object. These cover how the key is
 * taken on the file side and on the database side, each as a field name or an expression, and
 * which conflict type applies on each side. It also holds the per-field settings and the import
 * fields.
 */
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtImportConfiguration
    {
        [JsonPropertyName("importType")]
        public string ImportType { get; set; }

        [JsonPropertyName("importConfigJson")]
        public string ImportConfigJson { get; set; }

        [JsonPropertyName("fileKeyField")]
        public string FileKeyField { get; set; }


        [JsonPropertyName("fileKeyExpression")]
        public string FileKeyExpression { get; set; }

        /// <summary>
        /// The attribute fixes the JSON key as dBKeyField with exactly this casing, so renaming the
        /// property does not change what is read or written.
        /// </summary>
        [JsonPropertyName("dBKeyField")]
        public string DBKeyField { get; set; }

        [JsonPropertyName("dBKeyExpression")]
        public string DBKeyExpression { get; set; }

        [JsonPropertyName("fileConflictType")]
        public MgmtImportFileConflictType FileConflictType { get; set; }

        [JsonPropertyName("dBConflictType")]
        public MgmtImportDBConflictType DBConflictType { get; set; }

        /// <summary>
        /// Both arrays stay null rather than empty when their keys are missing from the JSON, so
        /// check them before iterating.
        /// </summary>
        [JsonPropertyName("fieldConfig")]
        public FieldImportConfiguration[] FieldConfig { get; set; }

        [JsonPropertyName("importFields")]
        public MgmtImportField[] ImportFields { get; set; }

        [JsonPropertyName("iconName")]
        public string IconName { get; set; }

        [JsonPropertyName("internalName")]
        public string InternalName { get; set; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        [JsonPropertyName("displayNameConfig")]
        public string DisplayNameConfig { get; set; }

        [JsonPropertyName("isActiveExpression")]
        public string IsActiveExpression { get; set; }
    }
}
