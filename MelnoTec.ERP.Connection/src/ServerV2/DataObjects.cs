/*
 * Plain data classes that System.Text.Json maps to and from the server's JSON: export
 * configurations with nested field trees, scan profiles with their scan configs, credential rules,
 * root properties with import and menu settings, data cache metadata and a ResX import result.
 * Each property's JSON key is fixed by its JsonPropertyName attribute, not by the C# name. A key
 * missing from the JSON leaves the property at its default: null for strings, arrays and objects,
 * 0 or false for numbers and flags. The classes hold no logic, have no access modifier and so are
 * internal to the assembly, and several keep extra configuration as a plain string rather than a
 * typed object.
 */
using MelnoTec.DMS;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2 {
    /// <summary>
    /// One export definition: Fields is the top level of a tree built from ERPExportField, and
    /// MultiExport and HasPostOperation stay false when the JSON omits them.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ERPExportConfig {

        [JsonPropertyName("internalName")]
        public string InternalName { get; set; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        [JsonPropertyName("exportTypeId")]
        public string ExportTypeId { get; set; }

        /// <summary>
        /// A missing version key leaves 0, which can't be told apart here from an explicit 0.
        /// </summary>
        [JsonPropertyName("version")]
        public int Version { get; set; }

        [JsonPropertyName("multiExport")]
        public bool MultiExport { get; set; }

        /// <summary>
        /// Null when the key is absent or null, and an empty array when sent as [], so code reading
        /// the fields has to handle both.
        /// </summary>
        [JsonPropertyName("fields")]
        public ERPExportField[] Fields { get; set; }

        /// <summary>
        /// The key is matched exactly as spelled in the attribute, so changing that spelling
        /// changes which JSON key is read and written; the value stays a plain string in this
        /// class.
        /// </summary>
        [JsonPropertyName("additioanlConfigJson")]
        public string AdditioanlConfigJson { get; set; }

        [JsonPropertyName("rootDisplayName")]
        public string RootDisplayName { get; set; }

        [JsonPropertyName("hasPostOperation")]
        public bool HasPostOperation { get; set; }

    }

    /// <summary>
    /// One node of an export field tree: SubFields holds children of the same type, so fields can
    /// nest to any depth, and a leaf's SubFields may be null or empty depending on what the server
    /// sent.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ERPExportField {

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("tableColumnName")]
        public string TableColumnName { get; set; }

        [JsonPropertyName("expression")]
        public string Expression { get; set; }

        [JsonPropertyName("subFields")]
        public ERPExportField[] SubFields { get; set; }

    }

    /// <summary>
    /// A scan profile made of top-level flags, a Configs array of ERPScanConfig entries and
    /// FieldAssignment entries, with a ScanRef that each ERPScanConfig also carries.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ERPScanProfile {

        [JsonPropertyName( "id" )]
        public int Id { get; set; }

        [JsonPropertyName( "name" )]
        public string Name { get; set; }

        [JsonPropertyName( "displayName" )]
        public string DisplayName { get; set; }

        [JsonPropertyName( "description" )]
        public string Description { get; set; }

        [JsonPropertyName( "addToExistingEntry" )]
        public bool AddToExistingEntry { get; set; }

        /// <summary>
        /// ERPScanConfig has its own doOCR flag; neither class combines the two values.
        /// </summary>
        [JsonPropertyName( "doOCR" )]
        public bool DoOCR { get; set; }

        [JsonPropertyName( "isBarcodeProfile" )]
        public bool IsBarcodeProfile { get; set; }

        [JsonPropertyName( "isDirectProfile" )]
        public bool IsDirectProfile { get; set; }

        [JsonPropertyName( "configs" )]
        public ERPScanConfig[] Configs { get; set; }

        [JsonPropertyName( "scanRef" )]
        public int ScanRef { get; set; }

        /// <summary>
        /// The same key extendedConfiguration appears on ERPScanConfig and ERPRootProperties, each
        /// time as an unparsed string.
        /// </summary>
        [JsonPropertyName( "extendedConfiguration" )]
        public string ExtendedConfiguration { get; set; }

        [JsonPropertyName( "fieldAssignment" )]
        public ERPScanProfileFieldAssignment[] FieldAssignment { get; set; }

    }

    /// <summary>
    /// One entry of a profile's Configs; Barcode and BarcodeRegex are both plain strings, and this
    /// class neither compiles nor checks the regex.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ERPScanConfig {

        [JsonPropertyName( "id" )]
        public int Id { get; set; }

        [JsonPropertyName( "templateFile" )]
        public string TemplateFile { get; set; }

        [JsonPropertyName( "barcode" )]
        public string Barcode { get; set; }

        [JsonPropertyName( "barcodeRegex" )]
        public string BarcodeRegex { get; set; }

        [JsonPropertyName( "isActive" )]
        public bool IsActive { get; set; }

        [JsonPropertyName( "skipPage" )]
        public bool SkipPage { get; set; }

        [JsonPropertyName( "doOCR" )]
        public bool DoOCR { get; set; }

        [JsonPropertyName( "createEntry" )]
        public bool CreateEntry { get; set; }

        /// <summary>
        /// The dialog field arrives as a nested JSON object and becomes a full ERPDialogField
        /// instance.
        /// </summary>
        [JsonPropertyName( "field" )]
        public ERPDialogField Field { get; set; }

        [JsonPropertyName( "scanRef" )]
        public int ScanRef { get; set; }

        [JsonPropertyName( "extendedConfiguration" )]
        public string ExtendedConfiguration { get; set; }

        [JsonPropertyName( "applicationRootDir" )]
        public string ApplicationRootDir { get; set; }

    }

    /// <summary>
    /// A rule for one ERPCredObject that keeps its own allowed and denied lists apart from the
    /// inherited ones in four separate arrays; nothing here merges them or settles a string that
    /// appears in more than one list.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ERPCredRule {

        [JsonPropertyName( "object" )]
        public ERPCredObject Object { get; set; }

        [JsonPropertyName( "managementRule" )]
        public bool ManagementRule { get; set; }

        /// <summary>
        /// Stays false when the key is omitted, so a rule counts as enabled unless the JSON says
        /// otherwise.
        /// </summary>
        [JsonPropertyName( "disabled" )]
        public bool Disabled { get; set; }

        [JsonPropertyName( "allowed" )]
        public string[] Allowed { get; set; }

        [JsonPropertyName( "denied" )]
        public string[] Denied { get; set; }

        [JsonPropertyName( "inheritedAllowed" )]
        public string[] InheritedAllowed { get; set; }

        [JsonPropertyName( "inheritedDenied" )]
        public string[] InheritedDenied { get; set; }

    }

    /// <summary>
    /// Settings attached to a root: actions, a menu, per-table file import configs and two
    /// configuration strings kept unparsed.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ERPRootProperties {

        [JsonPropertyName( "extendedConfiguration" )]
        public string ExtendedConfiguration { get; set; }

        [JsonPropertyName( "rootActions" )]
        public ERPViewAction[] RootActions { get; set; }

        [JsonPropertyName( "importConfiguration" )]
        public TableWithImportConfig[] ImportConfiguration { get; set; }

        [JsonPropertyName( "userConfiguration" )]
        public string UserConfiguration { get; set; }

        [JsonPropertyName( "menu" )]
        public ERPMenu[] Menu { get; set; }
    }

    /// <summary>
    /// Pairs a table name with its import configs; since it is an array of pairs rather than a
    /// dictionary, one table name can appear in more than one entry.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class TableWithImportConfig {
        [JsonPropertyName( "table" )]
        public string Table { get; set; }

        [JsonPropertyName( "importConfig" )]
        public ERPFileImportConfig[] ImportConfig { get; set; }
    }

    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ERPDataCacheInfo {

        [JsonPropertyName( "cacheRefId" )]
        public int CacheRefId { get; set; }

        /// <summary>
        /// Read from a JSON date string; a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonPropertyName( "lastDataChange" )]
        public DateTime LastDataChange { get; set; }

        [JsonPropertyName( "columns" )]
        public ERPDataCacheColumn[] Columns { get; set; }

        /// <summary>
        /// Read from a JSON object whose values must all be strings; a number or nested object as a
        /// value makes deserialization fail.
        /// </summary>
        [JsonPropertyName( "viewMapping" )]
        public Dictionary<string, string> ViewMapping { get; set; }

        [JsonPropertyName( "viewFilter" )]
        public string ViewFilter { get; set; }
    }

    /// <summary>
    /// Uses the same keys type, code and message as RequestResultMessage but maps them to the
    /// differently named ResultType, ResultCode and ResultMessage.
    /// </summary>
    [System.Reflection.Obfuscation( Feature = "renaming", ApplyToMembers = true )]
    class ResXImportResult {

        [JsonPropertyName( "transactionId" )]
        public string TransactionId { get; set; }

        [JsonPropertyName( "type" )]
        public RequestResultType ResultType { get; set; }

        [JsonPropertyName( "code" )]
        public int ResultCode { get; set; }

        [JsonPropertyName( "message" )]
        public string ResultMessage { get; set; }
    }
}
