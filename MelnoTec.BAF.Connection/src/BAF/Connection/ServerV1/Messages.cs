/*
 * Plain data classes for the JSON messages exchanged with a server, each property bound to its
 * JSON key by JsonPropertyName so System.Text.Json reads and writes that exact name. Most classes
 * pair up as a request and its result, such as InitializeRequest with InitializeResult, or
 * GetCredRulesRequest with GetCredRulesResult. RequestResultMessage is the envelope that carries a
 * reply's status, call id and payload. None of the classes has logic or shared state.
 */
using System;
using System.Collections.Generic;

using System.Text.Json;
using System.Text.Json.Serialization;


namespace MelnoTec.BAF.Connection.ServerV1
{
  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ConfVirtualGroupMember {
    [JsonPropertyName("id")]
    public int Id { get; set; }
    [JsonPropertyName("state")]
    public ConfChangeState State { get; set; }
    [JsonPropertyName("object")]
    public BAFCredObject Object { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ExtAction {
    [JsonPropertyName("applicationId")]
    public String ApplicationId { get; set; }
    [JsonPropertyName("applicationName")]
    public String ApplicationName { get; set; }
    [JsonPropertyName("actionId")]
    public String ActionId { get; set; }
    [JsonPropertyName("Name")]
    public String Name { get; set; }
    [JsonPropertyName("application")]
    public ActionApplication Application { get; set; }
    [JsonPropertyName("flags")]
    public ActionFlags Flags { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ExtActionFileData {
    [JsonPropertyName("id")]
    public string Id { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ExtActionMainFileData: ExtActionFileData {
    [JsonPropertyName("fieldData")]
    public Dictionary<String, String> FieldData { get; set; }
    [JsonPropertyName("subFiles")]
    public ExtActionFileData[] SubFiles { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ExtActionResultMainFileData : ExtActionResultFileData {
    [JsonPropertyName("subFiles")]
    public ExtActionResultFileData[] SubFiles { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ImportError {
    [JsonPropertyName("type")]
    public ImportErrorType Type { get; set; }
    /// <summary>
    /// A JSON object whose values must all be strings, since it deserializes to a string-to-string
    /// dictionary.
    /// </summary>
    [JsonPropertyName("params")]
    public Dictionary<String, String> Params { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class InitializeRequest {
    [JsonPropertyName("minServerApi")]
    public UInt32 MinServerAPI { get; set; }
    [JsonPropertyName("maxServerApi")]
    public UInt32 MaxServerAPI { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class SaveConfigurationsRequest {
    [JsonPropertyName("applications")]
    public ConfApplication[] Applications { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class GetCredRulesRequest {
    [JsonPropertyName("resource")]
    public string Resource { get; set; }
    [JsonPropertyName("permissions")]
    public string[] Permissions { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class SetCredRulesRequest {
    [JsonPropertyName("resource")]
    public string Resource { get; set; }
    [JsonPropertyName("permissions")]
    public string[] Permissions { get; set; }
    [JsonPropertyName("rules")]
    public BAFCredRule[] Rules { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ApplicationRequest {
    [JsonPropertyName("application")]
    public BAFApplication Application { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ExtActionRequest {
    [JsonPropertyName("applicationId")]
    public String ApplicationId { get; set; }
    [JsonPropertyName("actionId")]
    public String ActionId { get; set; }
    [JsonPropertyName("files")]
    public ExtActionMainFileData[] Files { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class InitializeResult {
    [JsonPropertyName("result")]
    public InitializeResultType Result { get; set; }
    [JsonPropertyName("serverApiVersion")]
    public UInt32 ServerAPIVersion { get; set; }
    [JsonPropertyName("configuration")]
    public Dictionary<string, string> Configuration { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class GetMenuResult {
    [JsonPropertyName("mainItems")]
    public MainMenuItem[] MainItems { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class GetConfigurationsResult {
    [JsonPropertyName("applications")]
    public ConfApplication[] Applications { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class SaveConfigurationsResult {
    [JsonPropertyName("applications")]
    public ConfApplication[] Applications { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class GetCredRulesResult {
    [JsonPropertyName("rules")]
    public BAFCredRule[] Rules { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class GetApplicationsResult {
    [JsonPropertyName("applications")]
    public BAFApplication[] Applications { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ApplicationResult {
    [JsonPropertyName("application")]
    public BAFApplication Application { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class GetExtActionsResult {
    [JsonPropertyName("actions")]
    public ExtAction[] Actions { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class ExtActionResult {
    [JsonPropertyName("actionLink")]
    public String ActionLink { get; set; }
    [JsonPropertyName("files")]
    public ExtActionResultMainFileData[] Files { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class GetImportsResult {
    [JsonPropertyName("imports")]
    public ImportDefinition[] Imports { get; set; }
  }

  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
  internal class BAFCredRule {
    [JsonPropertyName("object")]
    public BAFCredObject Object { get; set; }
    [JsonPropertyName("allowed")]
    public string[] Allowed { get; set; }
    [JsonPropertyName("denied")]
    public string[] Denied { get; set; }
    [JsonPropertyName("inheritedAllowed")]
    public string[] InheritedAllowed { get; set; }
    [JsonPropertyName("inheritedDenied")]
    public string[] InheritedDenied { get; set; }
  }


  [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
   internal class RequestResultMessage {
     [JsonPropertyName("type")]
     public RequestResultType Type { get; set; }
     [JsonPropertyName("code")]
     public Int32 Code { get; set; }
     [JsonPropertyName("message")]
     public String Message { get; set; }
     [JsonPropertyName("callId")]
     public UInt32 CallId { get; set; }
     [JsonPropertyName("serverTimestamp")]
     public DateTime? ServerTimestamp { get; set; }
     [JsonPropertyName("resultType")]
     public String ResultType { get; set; }
     [JsonPropertyName("result")]
     public object Result { get; set; }
   }
}
