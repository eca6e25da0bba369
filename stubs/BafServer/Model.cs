// Stand-in for the BAF application server (not the real server): the data it keeps and sends.
// Names go out camelCase (see Json); enums go out as numbers, as the client reads them.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BafServer
{
    public enum ResultType
    {
        Ok = 0, Failed = 1, DBError = 2, InitializeError = 3, NotInitialized = 4, InvalidId = 5, InvalidData = 6,
        InternalError = 7, NotAuthenticated = 8, DMSError = 9, SecondFactorRequired = 10, ItemLocked = 11,
        NotLocked = 12, InvalidState = 13, PermissionDenied = 14, InvalidResource = 15, PackageNotLicensed = 16,
        InvalidApplicationPackage = 17, ActiveInstallation = 18, InvalidApplication = 19, RootDirNotEmpty = 20,
        RootDirCredentialsMissing = 21, NotCreateRootDir = 22
    }

    public enum InitializeResultType { Ok = 0, AlreadyInitialized = 1, InvalidClientVersion = 2, InternalError = 3, PermissionDenied = 4 }

    public enum ImportErrorType { Unknown = 0, IncompatiblePackage = 1, CurrentVersionInstalled = 2, NewerVersionInstalled = 3, InvalidPackageSignature = 4, InvalidPackageFile = 5, PackageFileMissing = 6 }

    public enum ProcessState { Unavailable = 0, Stopped = 1, Starting = 2, Running = 3, Stopping = 4, Error = 5 }

    public enum ChangeState { Unchanged = 0, Create = 1, Edit = 2, Delete = 3 }

    public enum CredObjectType { Unknown = 0, User = 1, Group = 2, VirtualGroup = 3 }

    internal static class Json
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public static string Serialize(object value) => JsonSerializer.Serialize(value, value.GetType(), Options);
        public static T Deserialize<T>(string text) => JsonSerializer.Deserialize<T>(text, Options);
    }

    public class Session
    {
        public string Id { get; set; }
        public string Token { get; set; }
        public string UserName { get; set; }
        /// <summary>When set, initialising the session asks for this code first.</summary>
        public string SecondFactorCode { get; set; }
        public bool SecondFactorPassed { get; set; }
        public bool Initialized { get; set; }
        public uint ApiVersion { get; set; }
    }

    public class SubMenuItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string Url { get; set; }
        public string IndicatorId { get; set; }
        public string IndicatorName { get; set; }
        public string IndicatorUrl { get; set; }
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
    }

    public class MainMenuItem : SubMenuItem
    {
        public string MergeGroup { get; set; }
        public SubMenuItem MainAction { get; set; }
        public SubMenuItem[] Items { get; set; }
    }

    public class ExtAction
    {
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string ActionId { get; set; }
        [JsonPropertyName("Name")]
        public string Name { get; set; }
        public int Application { get; set; }
        public int Flags { get; set; }
        /// <summary>The page the client opens after running the action.</summary>
        [JsonIgnore]
        public string Url { get; set; }
    }

    public class ImportDefinition
    {
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>One import run: the form fields and files the client posted.</summary>
    public class PerformedImport
    {
        public string ApplicationId { get; set; }
        public string ImportId { get; set; }
        public string SessionId { get; set; }
        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();
        public Dictionary<string, StoredFile> Files { get; } = new Dictionary<string, StoredFile>();
    }

    public class StoredFile
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public byte[] Content { get; set; }
        public Dictionary<string, string> FieldData { get; set; }
    }

    public class CredObject
    {
        public string Id { get; set; }
        public CredObjectType Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Login { get; set; }
        public string SourceName { get; set; }
        public string SourceDisplayName { get; set; }
    }

    public class CredRule
    {
        public CredObject Object { get; set; }
        public string[] Allowed { get; set; }
        public string[] Denied { get; set; }
        public string[] InheritedAllowed { get; set; }
        public string[] InheritedDenied { get; set; }
    }

    public class ConfVirtualGroupMember
    {
        public int Id { get; set; }
        public ChangeState State { get; set; }
        public CredObject Object { get; set; }
    }

    public class ConfVirtualGroup
    {
        public int Id { get; set; }
        public ChangeState State { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public ConfVirtualGroupMember[] Members { get; set; }
    }

    public class ConfApplication
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool PermissionDenied { get; set; }
        public bool DeleteDenied { get; set; }
        public ConfVirtualGroup[] VirtualGroups { get; set; }
    }

    public class Application
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Copyright { get; set; }
        public string Changelog { get; set; }
        public string Version { get; set; }
        public string Variant { get; set; }
        public ProcessState State { get; set; }
        public bool Disabled { get; set; }
        public bool Connected { get; set; }
        public string Error { get; set; }
        public string RootDir { get; set; }
        public bool CanDelete { get; set; } = true;
        public bool IsDistributed { get; set; }

        // What the application brings along; shown while it runs and is enabled.
        [JsonIgnore]
        public List<MainMenuItem> Menu { get; set; } = new List<MainMenuItem>();
        [JsonIgnore]
        public List<ExtAction> Actions { get; set; } = new List<ExtAction>();
        [JsonIgnore]
        public List<ImportDefinition> Imports { get; set; } = new List<ImportDefinition>();
        [JsonIgnore]
        public List<ConfVirtualGroup> VirtualGroups { get; set; } = new List<ConfVirtualGroup>();
    }

    /// <summary>
    /// An application package as the DMS holds it under its file id: the application it installs,
    /// with what that brings along.
    /// </summary>
    public class Package
    {
        public Application Application { get; set; }
        public string RootDirSuggestion { get; set; }
    }

    public class ImportError
    {
        public ImportErrorType Type { get; set; }
        public Dictionary<string, string> Params { get; set; } = new Dictionary<string, string>();
    }

    public class ValidateImportResult
    {
        public ImportError Error { get; set; }
        public string ApplicationId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Changelog { get; set; }
        public string Description { get; set; }
        public string Copyright { get; set; }
        public string Version { get; set; }
        public string Variant { get; set; }
        public string RootDirSuggestion { get; set; }
        public Application CurrentInstallation { get; set; }
    }

    // Requests and results

    public class InitializeRequest { public uint MinServerApi { get; set; } public uint MaxServerApi { get; set; } }

    public class InitializeResult
    {
        public InitializeResultType Result { get; set; }
        public uint ServerApiVersion { get; set; }
        public Dictionary<string, string> Configuration { get; set; }
    }

    public class CredRulesRequest
    {
        public string Resource { get; set; }
        public string[] Permissions { get; set; }
        public CredRule[] Rules { get; set; }
    }

    public class ExtActionFile
    {
        public string Id { get; set; }
        public Dictionary<string, string> FieldData { get; set; }
        public ExtActionFile[] SubFiles { get; set; }
    }

    public class ExtActionRequest
    {
        public string ApplicationId { get; set; }
        public string ActionId { get; set; }
        public ExtActionFile[] Files { get; set; }
    }

    public class ExtActionResultFile
    {
        public string Id { get; set; }
        public string Link { get; set; }
        public string FileId { get; set; }
        public ExtActionResultFile[] SubFiles { get; set; }
    }

    public class ExtActionResult
    {
        public string ActionLink { get; set; }
        public ExtActionResultFile[] Files { get; set; }
    }
}
