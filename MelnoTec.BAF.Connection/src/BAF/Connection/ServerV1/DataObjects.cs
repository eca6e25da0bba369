using System;
using System.Text.Json.Serialization;

namespace MelnoTec.BAF.Connection.ServerV1
{
  // Wire twins of the library types in Structs.cs; their fields are the ones the converters in
  // ServerREST/BAFServerRESTHelpers.cs copy.

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class MainMenuItem : IMenuItem {
    /// <summary>
    /// This is a top-level menu entry. Unlike SubMenuItem it has a merge group, a main action and
    /// child items. The explicit names keep the wire names fixed whatever the property is called,
    /// since System.Text.Json matches names case-sensitively by default.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("mergeGroup")]
    public string MergeGroup { get; set; }
    [JsonPropertyName("icon")]
    public string Icon { get; set; }
    [JsonPropertyName("url")]
    public string Url { get; set; }
    [JsonPropertyName("mainAction")]
    public SubMenuItem MainAction { get; set; }
    /// <summary>
    /// The children are SubMenuItems, which have no items of their own, so a menu is at most two
    /// levels deep.
    /// </summary>
    [JsonPropertyName("items")]
    public SubMenuItem[] Items { get; set; }
    [JsonPropertyName("indicatorId")]
    public string IndicatorId { get; set; }
    [JsonPropertyName("indicatorName")]
    public string IndicatorName { get; set; }
    [JsonPropertyName("indicatorUrl")]
    public string IndicatorUrl { get; set; }
    [JsonPropertyName("applicationId")]
    public string ApplicationId { get; set; }
    [JsonPropertyName("applicationName")]
    public string ApplicationName { get; set; }
  }

  /// <summary>
  /// This has the same fields as MainMenuItem without mergeGroup, mainAction and items.
  /// </summary>
  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class SubMenuItem : IMenuItem {
    [JsonPropertyName("id")]
    public string Id { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("icon")]
    public string Icon { get; set; }
    [JsonPropertyName("url")]
    public string Url { get; set; }
    [JsonPropertyName("indicatorId")]
    public string IndicatorId { get; set; }
    [JsonPropertyName("indicatorName")]
    public string IndicatorName { get; set; }
    [JsonPropertyName("indicatorUrl")]
    public string IndicatorUrl { get; set; }
    [JsonPropertyName("applicationId")]
    public string ApplicationId { get; set; }
    [JsonPropertyName("applicationName")]
    public string ApplicationName { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ConfApplication {
    /// <summary>
    /// Ids here are Guids, so an id that is not in Guid form makes deserialization fail. Keys
    /// missing from the JSON leave the property's default: null for strings and arrays, false for
    /// bools.
    /// </summary>
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }
    [JsonPropertyName("permissionDenied")]
    public bool PermissionDenied { get; set; }
    [JsonPropertyName("deleteDenied")]
    public bool DeleteDenied { get; set; }
    [JsonPropertyName("virtualGroups")]
    public ConfVirtualGroup[] VirtualGroups { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ConfVirtualGroup {
    /// <summary>
    /// Unlike the application, a virtual group has a numeric id, so a JSON string here fails to
    /// deserialize.
    /// </summary>
    [JsonPropertyName("id")]
    public int Id { get; set; }
    [JsonPropertyName("state")]
    public ConfChangeState State { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }
    [JsonPropertyName("description")]
    public string Description { get; set; }
    [JsonPropertyName("members")]
    public ConfVirtualGroupMember[] Members { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class BAFCredObject {
    [JsonPropertyName("id")]
    public string Id { get; set; }
    [JsonPropertyName("type")]
    public CredObjectType Type { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("description")]
    public string Description { get; set; }
    [JsonPropertyName("login")]
    public string Login { get; set; }
    [JsonPropertyName("sourceName")]
    public string SourceName { get; set; }
    [JsonPropertyName("sourceDisplayName")]
    public string SourceDisplayName { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class BAFApplication {
    /// <summary>
    /// The id is a Guid here, while ImportDefinition and the menu items carry the application id as
    /// a string.
    /// </summary>
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }
    [JsonPropertyName("description")]
    public string Description { get; set; }
    [JsonPropertyName("copyright")]
    public string Copyright { get; set; }
    [JsonPropertyName("changelog")]
    public string Changelog { get; set; }
    [JsonPropertyName("version")]
    public string Version { get; set; }
    [JsonPropertyName("variant")]
    public string Variant { get; set; }
    [JsonPropertyName("state")]
    public ProcessState State { get; set; }
    [JsonPropertyName("disabled")]
    public bool Disabled { get; set; }
    [JsonPropertyName("connected")]
    public bool Connected { get; set; }
    [JsonPropertyName("error")]
    public string Error { get; set; }
    [JsonPropertyName("rootDir")]
    public string RootDir { get; set; }
    [JsonPropertyName("canDelete")]
    public bool CanDelete { get; set; }
    [JsonPropertyName("isDistributed")]
    public bool IsDistributed { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ImportDefinition {
    [JsonPropertyName("applicationId")]
    public string ApplicationId { get; set; }
    [JsonPropertyName("applicationName")]
    public string ApplicationName { get; set; }
    [JsonPropertyName("id")]
    public string Id { get; set; }
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ExtActionResultFileData {
    [JsonPropertyName("id")]
    public string Id { get; set; }
    [JsonPropertyName("link")]
    public string Link { get; set; }
    [JsonPropertyName("fileId")]
    public string FileId { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ValidateImportResult {
    [JsonPropertyName("error")]
    public ImportError Error { get; set; }
    [JsonPropertyName("applicationId")]
    public string ApplicationId { get; set; }
    [JsonPropertyName("name")]
    public string Name { get; set; }
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }
    [JsonPropertyName("changelog")]
    public string Changelog { get; set; }
    [JsonPropertyName("description")]
    public string Description { get; set; }
    [JsonPropertyName("copyright")]
    public string Copyright { get; set; }
    [JsonPropertyName("version")]
    public string Version { get; set; }
    [JsonPropertyName("variant")]
    public string Variant { get; set; }
    [JsonPropertyName("rootDirSuggestion")]
    public string RootDirSuggestion { get; set; }
    /// <summary>
    /// This reuses BAFApplication, so a field added there is also read here.
    /// </summary>
    [JsonPropertyName("currentInstallation")]
    public BAFApplication CurrentInstallation { get; set; }
  }
}
