/*
 * Describes a mapping table as a System.Text.Json data object. It holds its columns, scan
 * profiles, import and export configurations, credential rules, post operations and interface
 * mappings as nested arrays. Every array property is null, not empty, when its key is absent, so
 * check each one before iterating.
 */
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Represents an ERP mapping table definition.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtTable
    {
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }

        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Not nullable, so a missing timestamp key leaves DateTime.MinValue rather than null,
        /// unlike the nullable Timestamp on MgmtInterface.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonPropertyName("applicationId")]
        public int ApplicationId { get; set; }

        [JsonPropertyName("tableName")]
        public string TableName { get; set; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        [JsonPropertyName("importDataRef")]
        public int ImportDataRef { get; set; }

        [JsonPropertyName("tableColumns")]
        public MgmtTableColumn[] TableColumns { get; set; }

        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }

        [JsonPropertyName("stopInheritance")]
        public bool StopInheritance { get; set; }

        [JsonPropertyName("scanProfiles")]
        public MgmtScanProfile[] ScanProfiles { get; set; }

        [JsonPropertyName("importConfigurations")]
        public MgmtImportConfiguration[] ImportConfigurations { get; set; }

        [JsonPropertyName("exportConfigurations")]
        public MgmtExportConfiguration[] ExportConfigurations { get; set; }

        [JsonPropertyName("credRules")]
        public ERPCredRule[] CredRules { get; set; }

        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }

        /// <summary>
        /// Post operations here are structured MgmtScriptAction entries, while
        /// MgmtExportConfiguration keeps its post operation as a single string.
        /// </summary>
        [JsonPropertyName("postOperations")]
        public MgmtScriptAction[] PostOperations { get; set; }

        /// <summary>
        /// The key interfaceMapping carries an array of mappings here, while MgmtInterface uses the
        /// same key for a single MgmtInterfaceMapping.
        /// </summary>
        [JsonPropertyName("interfaceMapping")]
        public MgmtInterfaceMapping[] InterfaceMapping { get; set; }

        [JsonPropertyName("hasError")]
        public bool HasError { get; set; }

        [JsonPropertyName("staticTable")]
        public bool StaticTable { get; set; }
    }
}
