/*
 * Defines the JSON shapes exchanged with the server, read and written by System.Text.Json. Each
 * JsonPropertyName attribute sets the camelCase key on the wire, so C# members may be renamed but
 * the attribute strings must stay. Request classes wrap ids or arrays sent out, and Result classes
 * wrap what comes back, mostly arrays of ConfApplicationConfiguration or
 * ConfApplicationPermissions. ConfViewGroup and CredDescriptionObject nest into trees that
 * deserialize in one pass. Any key absent from the JSON leaves its member at the default: zero,
 * false or null.
 */
using System;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// One stored configuration of an application, linked by both the numeric ApplicationId and the
    /// string ConfigurationId. SaveApplicationConfigurationsRequest sends it, and
    /// GetConfigurationElementsResult and SaveApplicationConfigurationsResult return it.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfApplicationConfiguration
    {
        [JsonPropertyName("applicationId")] public int ApplicationId { get; set; }
        [JsonPropertyName("configurationId")] public string ConfigurationId { get; set; }
        [JsonPropertyName("configuration")] public string Configuration { get; set; }
        [JsonPropertyName("template")] public string Template { get; set; }
        /// <summary>
        /// Timestamp is nullable, so a missing or null key leaves it null rather than
        /// DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("timestamp")] public DateTime? Timestamp { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfPermissionRule
    {
        /// <summary>
        /// Deny is a plain bool, so a rule without a deny key reads as false; Condition stays null
        /// when its key is absent.
        /// </summary>
        [JsonPropertyName("permission")] public string Permission { get; set; }
        [JsonPropertyName("deny")] public bool Deny { get; set; }
        [JsonPropertyName("condition")] public string Condition { get; set; }
    }
    /// <summary>
    /// An application as the server describes it, with its tables and the root of its view group
    /// tree; the three bool flags read as false when their keys are missing.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfApplication
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("configurationId")] public string ConfigurationId { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("displayName")] public string DisplayName { get; set; }
        [JsonPropertyName("configuration")] public string Configuration { get; set; }
        [JsonPropertyName("permissionDenied")] public bool PermissionDenied { get; set; }
        [JsonPropertyName("deleteDenied")] public bool DeleteDenied { get; set; }
        [JsonPropertyName("extendedServiceUnlocked")] public bool ExtendedServiceUnlocked { get; set; }
        [JsonPropertyName("tables")] public ConfTable[] Tables { get; set; }
        /// <summary>
        /// RootViewGroup is a single node; the rest of the tree hangs below it through
        /// ConfViewGroup.Childs.
        /// </summary>
        [JsonPropertyName("rootViewGroup")] public ConfViewGroup RootViewGroup { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfViewGroup
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("iconName")] public string IconName { get; set; }
        /// <summary>
        /// ViewId is null when the key is absent or null, so a node can exist without any view id.
        /// </summary>
        [JsonPropertyName("viewId")] public int? ViewId { get; set; }
        /// <summary>
        /// The wire key is spelled "childs" and must stay so to match the server's JSON. A leaf may
        /// arrive without the key, which leaves Childs null rather than an empty array, so code
        /// walking the tree needs a null check.
        /// </summary>
        [JsonPropertyName("childs")] public ConfViewGroup[] Childs { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfTable
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("tableName")] public string TableName { get; set; }
        [JsonPropertyName("displayName")] public string DisplayName { get; set; }
        [JsonPropertyName("isInterface")] public bool IsInterface { get; set; }
        [JsonPropertyName("staticTable")] public bool StaticTable { get; set; }
        [JsonPropertyName("tableColumns")] public ConfTableColumn[] TableColumns { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfTableColumn
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("columnName")] public string ColumnName { get; set; }
        [JsonPropertyName("displayName")] public string DisplayName { get; set; }
        /// <summary>
        /// By default System.Text.Json reads and writes enums such as ERPDataType and
        /// ERPStorageType as their numeric values. Without a string converter in the serializer
        /// options, changing those enum members' numbers changes the wire format.
        /// </summary>
        [JsonPropertyName("type")] public ERPDataType Type { get; set; }
        [JsonPropertyName("storageType")] public ERPStorageType StorageType { get; set; }
        [JsonPropertyName("isSystemColumn")] public bool IsSystemColumn { get; set; }
        /// <summary>
        /// ReferencedTable is nullable, so a column without a referenced table id carries null
        /// rather than zero.
        /// </summary>
        [JsonPropertyName("referencedTable")] public int? ReferencedTable { get; set; }
        [JsonPropertyName("referenceName")] public string ReferenceName { get; set; }
    }
    /// <summary>
    /// Permission data for one application: its permission groups, its virtual groups, and
    /// RootItem, the top of a CredDescriptionObject tree. It is the element type of the save
    /// request and of the get and save results.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfApplicationPermissions
    {
        [JsonPropertyName("applicationId")] public int ApplicationId { get; set; }
        [JsonPropertyName("configurationId")] public string ConfigurationId { get; set; }
        [JsonPropertyName("permissionGroups")] public ConfPermissionGroup[] PermissionGroups { get; set; }
        [JsonPropertyName("virtualGroups")] public ConfVirtualGroup[] VirtualGroups { get; set; }
        [JsonPropertyName("rootItem")] public CredDescriptionObject RootItem { get; set; }
    }
    /// <summary>
    /// A tree node nested through SubItems. Each node carries its own CredRules and two separate
    /// flags, WithInheritance and InheritRules, which both read as false when their keys are
    /// absent.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CredDescriptionObject
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("displayName")] public string DisplayName { get; set; }
        [JsonPropertyName("subItems")] public CredDescriptionObject[] SubItems { get; set; }
        [JsonPropertyName("withInheritance")] public bool WithInheritance { get; set; }
        [JsonPropertyName("inheritRules")] public bool InheritRules { get; set; }
        [JsonPropertyName("credRules")] public ERPCredRule[] CredRules { get; set; }
        [JsonPropertyName("timestamp")] public DateTime? Timestamp { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfVirtualGroupMember
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        /// <summary>
        /// State uses ConfChangeState, while MgmtApplication.State uses MgmtChangeState, so the two
        /// enums must not be mixed up when mapping between these types.
        /// </summary>
        [JsonPropertyName("state")] public ConfChangeState State { get; set; }
        [JsonPropertyName("object")] public ERPCredObject Object { get; set; }
        [JsonPropertyName("extendedConfiguration")] public string ExtendedConfiguration { get; set; }
    }
    /// <summary>
    /// Each request and result wrapper below holds one array or value, so the JSON body is an
    /// object with named keys. For example, GetApplicationPermissionsRequest with ids 1 and 2
    /// serializes as {"applicationIds":[1,2]}.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveApplicationConfigurationsRequest
    {
        [JsonPropertyName("configurations")] public ConfApplicationConfiguration[] Configurations { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetApplicationPermissionsRequest
    {
        [JsonPropertyName("applicationIds")] public int[] ApplicationIds { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveApplicationPermissionsRequest
    {
        [JsonPropertyName("permissions")] public ConfApplicationPermissions[] Permissions { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class UnlockExtendedServiceRequest
    {
        [JsonPropertyName("applicationId")] public int ApplicationId { get; set; }
        /// <summary>
        /// ServiceUnlockKey is sent as given; nothing here checks its form.
        /// </summary>
        [JsonPropertyName("serviceUnlockKey")] public string ServiceUnlockKey { get; set; }
    }

    /// <summary>
    /// Returns three separate arrays rather than nesting them. Each configuration and permission
    /// entry carries its own ApplicationId and ConfigurationId, which lets it be matched to an
    /// entry of Applications.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetConfigurationElementsResult
    {
        [JsonPropertyName("applications")] public ConfApplication[] Applications { get; set; }
        [JsonPropertyName("configurations")] public ConfApplicationConfiguration[] Configurations { get; set; }
        [JsonPropertyName("permissions")] public ConfApplicationPermissions[] Permissions { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveApplicationConfigurationsResult
    {
        [JsonPropertyName("configurations")] public ConfApplicationConfiguration[] Configurations { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetApplicationPermissionsResult
    {
        [JsonPropertyName("permissions")] public ConfApplicationPermissions[] Permissions { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveApplicationPermissionsResult
    {
        [JsonPropertyName("permissions")] public ConfApplicationPermissions[] Permissions { get; set; }
    }

    /// <summary>
    /// RequestPostOpDebugRequest sends an application id, and RequestPostOpDebugResult returns a
    /// port. DismissPostOpDebugRequest sends a port under the same "port" key.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RequestPostOpDebugRequest
    {
        [JsonPropertyName("applicationId")] public int ApplicationId { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DismissPostOpDebugRequest
    {
        /// <summary>
        /// The C# name DebugPort differs from the wire key "port"; the attribute, not the property
        /// name, decides the key.
        /// </summary>
        [JsonPropertyName("port")] public string DebugPort { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RequestPostOpDebugResult
    {
        /// <summary>
        /// The port is a string on the wire; with default options a numeric JSON value here fails
        /// to deserialize.
        /// </summary>
        [JsonPropertyName("port")] public string DebugPort { get; set; }
    }

    /// <summary>
    /// Full application record. Unlike in the Conf types, ApplicationId here is a string and Id is
    /// the int. Timestamp is a non-nullable DateTime, so it becomes DateTime.MinValue when the key
    /// is missing.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtApplication
    {
        [JsonPropertyName("state")] public MgmtChangeState State { get; set; }
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("applicationId")] public string ApplicationId { get; set; }
        [JsonPropertyName("timestamp")] public DateTime Timestamp { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; }
        [JsonPropertyName("displayName")] public string DisplayName { get; set; }
        [JsonPropertyName("copyright")] public string Copyright { get; set; }
        [JsonPropertyName("description")] public string Description { get; set; }
        [JsonPropertyName("changelog")] public string Changelog { get; set; }
        [JsonPropertyName("version")] public int Version { get; set; }
        [JsonPropertyName("rootViewGroupId")] public int RootViewGroupId { get; set; }
        [JsonPropertyName("isProtected")] public bool IsProtected { get; set; }
        [JsonPropertyName("exportInformation")] public MgmtExportInformation ExportInformation { get; set; }
        [JsonPropertyName("importInformation")] public MgmtImportInformation ImportInformation { get; set; }
        [JsonPropertyName("isReadOnly")] public bool IsReadOnly { get; set; }
        [JsonPropertyName("credRules")] public ERPCredRule[] CredRules { get; set; }
        [JsonPropertyName("iconName")] public string IconName { get; set; }
        [JsonPropertyName("extendedConfiguration")] public string ExtendedConfiguration { get; set; }
        [JsonPropertyName("rootDir")] public string RootDir { get; set; }
        [JsonPropertyName("script")] public string Script { get; set; }
        [JsonPropertyName("configurationTemplate")] public string ConfigurationTemplate { get; set; }
        [JsonPropertyName("configuration")] public string Configuration { get; set; }
        [JsonPropertyName("configurationId")] public string ConfigurationId { get; set; }
        [JsonPropertyName("hasError")] public bool HasError { get; set; }
        [JsonPropertyName("permissionDenied")] public bool PermissionDenied { get; set; }
        [JsonPropertyName("deleteDenied")] public bool DeleteDenied { get; set; }
        [JsonPropertyName("stopInheritance")] public bool StopInheritance { get; set; }
        [JsonPropertyName("exportedFunctions")] public MgmtScriptAction[] ExportedFunctions { get; set; }
        [JsonPropertyName("scheduledActions")] public MgmtScheduledAction[] ScheduledActions { get; set; }
        [JsonPropertyName("virtualGroups")] public MgmtVirtualGroup[] VirtualGroups { get; set; }
        /// <summary>
        /// MgmtPermissionGroup and MgmtTranslationConfiguration are BindableClass types without
        /// JsonPropertyName attributes, so their JSON keys come from the serializer's naming
        /// options rather than from set strings.
        /// </summary>
        [JsonPropertyName("permissionGroups")] public MgmtPermissionGroup[] PermissionGroups { get; set; }
        [JsonPropertyName("counters")] public MgmtCounter[] Counters { get; set; }
        [JsonPropertyName("menu")] public ERPMenu[] Menu { get; set; }
        [JsonPropertyName("translationConfiguration")] public MgmtTranslationConfiguration TranslationConfiguration { get; set; }
        [JsonPropertyName("userConfiguration")] public string UserConfiguration { get; set; }
    }
    /// <summary>
    /// Maps an application's interface onto a table, a field and a view group by name. Each
    /// FieldMapping entry pairs an interface field name with a Mapping string and a
    /// MgmtInterfaceFieldMappingType.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtInterfaceMapping
    {
        [JsonPropertyName("applicationId")] public string ApplicationId { get; set; }
        [JsonPropertyName("interfaceName")] public string InterfaceName { get; set; }
        [JsonPropertyName("tableName")] public string TableName { get; set; }
        [JsonPropertyName("fieldName")] public string FieldName { get; set; }
        [JsonPropertyName("viewGroupName")] public string ViewGroupName { get; set; }
        [JsonPropertyName("timestamp")] public DateTime? Timestamp { get; set; }
        [JsonPropertyName("fieldMapping")] public MgmtInterfaceFieldMapping[] FieldMapping { get; set; }
    }
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class MgmtInterfaceFieldMapping
    {
        [JsonPropertyName("interfaceFieldName")] public string InterfaceFieldName { get; set; }
        [JsonPropertyName("mapping")] public string Mapping { get; set; }
        [JsonPropertyName("type")] public MgmtInterfaceFieldMappingType Type { get; set; }
    }
}
