// Stand-in for the DMS server (not the real server): what it sends and reads on the wire, in the
// shapes the DMS client (019 ServerV2) uses. Names go out camelCase (see Json), enums as numbers.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace DmsServer
{
    public enum RequestResultType
    {
        Ok = 0, Failed = 1, FileExists = 6, FolderExists = 7, FieldExists = 8, FieldGroupExists = 9, NotExists = 11,
        InvalidParent = 12, InvalidId = 13, InvalidVersion = 14, InvalidName = 15, NotEmpty = 17, NotAuthenticated = 19,
        InvalidQuery = 20, LoginError = 21, AlreadyLocked = 22, NotLocked = 23, NotOwnLock = 24, DataCorrupted = 30,
        PermissionDenied = 31, FieldNotExists = 32, LinkExists = 44, NotSupported = 46, InvalidRequest = 47, InvalidData = 51, FileIsArchived = 16, OpenPACError = 41,
    }

    public enum LoginResultType
    {
        Ok = 0, InvalidClientVersion = 1, WrongUsernameOrPassword = 3, AccountDisabled = 5, LockedTemporarily = 6, PasswordTooShort = 9,
        RecentlyUsed = 14, AuthentificationRequired = 22, InvalidCredentials = 23, InvalidChallenge = 25, SecondFactorRequired = 30,
        InitSecondFactor = 31, InvalidSecondFactor = 32,
    }

    [Flags]
    public enum ServerLoginFeatures { Unknown = 0, ChallengeResponseLogin = 1 << 1 }

    [Flags]
    public enum EntryType
    {
        Unknown = 0, Folder = 1 << 0, File = 1 << 1, FieldGroup = 1 << 2, Field = 1 << 3, FileLink = 1 << 6, FolderLink = 1 << 7,
        Container = Folder | FieldGroup, Link = FileLink | FolderLink,
    }

    [Flags]
    public enum LockFlags { None = 0, SessionLock = 1 << 0, PermanentLock = 1 << 1, DropLock = 1 << 10, AllowPartial = 1 << 11 }

    [Flags]
    public enum Credential : long
    {
        All = -1, UserManagement = 1, ChangeServerCredentials = 2, ModifyFields = 8, DropLocks = 16, Read = 64,
        Write = 128, Create = 256, Delete = 512, ChangePermissions = 1024, Version = 2048, Archive = 4096, Login = 8192,
        ReadFolder = 128 * 1024, ModifyFolder = 256 * 1024, Destroy = 1024 * 1024, ChangeDMSParameters = 2 * 1024 * 1024,
    }

    public enum CredObjectType { Unknown = 0, User = 1, Group = 2, VirtualGroup = 3 }

    public enum NotificationType { FSEntryAdded = 3, FSEntryRemoved = 4, FSEntryChanged = 5, FSEntryLockChanged = 6 }

    internal static class Json
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public static string Serialize(object value) => JsonSerializer.Serialize(value, value.GetType(), Options);
        public static T Deserialize<T>(string text) => JsonSerializer.Deserialize<T>(text, Options);
        public static T Deserialize<T>(JsonElement e) =>
            e.ValueKind == JsonValueKind.Undefined || e.ValueKind == JsonValueKind.Null ? default : JsonSerializer.Deserialize<T>(e.GetRawText(), Options);
    }

    public class ChallengeResponseData
    {
        public string PublicKey { get; set; }
        public string KeyId { get; set; }
        public string Description { get; set; }
        public string DeviceId { get; set; }
    }

    public class ArchiveTimespan
    {
        public string Name { get; set; }
        public int Days { get; set; }
        public int Months { get; set; }
        public int Years { get; set; }
    }

    public class ServerConfiguration
    {
        public int DisplayedVersionFields { get; set; }
        public string DefaultVersionIncrement { get; set; }
        public ArchiveTimespan[] ArchiveTimespans { get; set; }
        public string[] Permissions { get; set; }
        public Dictionary<string, string> Configuration { get; set; }
    }

    /// <summary>The SMTP profiles as the client sends them (see Api.SetMailConfiguration for their secrets).</summary>
    public class MailConfiguration
    {
        public JsonObject[] SmtpConfigurations { get; set; } = new JsonObject[0];
        public Dictionary<string, string> AdditionalData { get; set; } = new Dictionary<string, string>();
    }

    public class SecondFactorInfo
    {
        public string Key { get; set; }
        public string Url { get; set; }
        public string UserName { get; set; }
        public string UserDisplayName { get; set; }
    }

    /// <summary>A password policy as the login errors and the user management send it (the wire's key names).</summary>
    public class PasswordPolicy
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public uint MinLength { get; set; }
        public uint MaxLength { get; set; }
        public uint MaxLifetime { get; set; }
        public uint MinLifetime { get; set; }
        [JsonPropertyName("comareLastPasswords")]
        public uint CompareLastPasswords { get; set; }
        public uint CompareUserDataLength { get; set; }
        public uint LockoutDuration { get; set; }
        public uint LockoutObservationWindow { get; set; }
        public uint MaxFailedAttemps { get; set; }
        [JsonPropertyName("minCHarTypes")]
        public uint MinCharTypes { get; set; }
        public uint CompareDictionaryLength { get; set; }
    }

    public class UserManagementCustomId
    {
        public string Id { get; set; }
        public string SourceName { get; set; }
        public string SourceDisplayName { get; set; }
    }

    /// <summary>A user or group as the user management reads and writes it.</summary>
    public class UserManagementEntity
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string[] ParentGroups { get; set; }
        public string Description { get; set; }
        public Dictionary<string, string> EntityAttributes { get; set; }
        public UserManagementCustomId[] CustomIds { get; set; }
    }

    public class UserManagementUser : UserManagementEntity
    {
        public string Forename { get; set; }
        public string Surname { get; set; }
        public string DisplayName { get; set; }
        public string PasswordPolicyName { get; set; }
        public bool Enabled { get; set; }
        public bool PasswordChangeForced { get; set; }
        public bool PasswordChangeDenied { get; set; }
        public DateTime Expires { get; set; }
        public string Password { get; set; }
        public bool? Locked { get; set; }
    }

    public class UserManagementGroup : UserManagementEntity
    {
        public string[] ChildUsers { get; set; }
        public string[] ChildGroups { get; set; }
    }

    /// <summary>One part of the server's configuration: the entries of a group (e.g. the pushed client settings).</summary>
    public class ConfigurationPart
    {
        public string GroupId { get; set; }
        public ConfigurationPartConfig[] Configs { get; set; }
    }

    public class ConfigurationPartConfig
    {
        public int Position { get; set; }
        public string DisplayName { get; set; }
        public string[] CredentialIds { get; set; }
        public string JsonString { get; set; }
    }

    /// <summary>The answer to a login or password change; the client reads it on LoginError too.</summary>
    public class LoginResult
    {
        public LoginResultType Result { get; set; }
        [JsonPropertyName("serverAPIVersion")]
        public uint ServerAPIVersion { get; set; }
        public string SessionId { get; set; }
        public string ServerUserId { get; set; }
        public ServerConfiguration Configuration { get; set; }
        /// <summary>The login result names it pluginConfiguration, the password change pluginConfig.</summary>
        public PluginSetting[] PluginConfiguration { get; set; }
        public PluginSetting[] PluginConfig { get; set; }
        public string ServerClientName { get; set; }
        public string SessionUserName { get; set; }
        public string SessionUserDisplayName { get; set; }
        public string ClientConfiguration { get; set; }
        public MailConfiguration MailConfiguration { get; set; }
        public SecondFactorInfo SecondFactorInfo { get; set; }
        public PasswordPolicy PasswordPolicy { get; set; }
        public string Token { get; set; }
    }

    public class LockInfo
    {
        public string LockedBy { get; set; }
        public string LockId { get; set; }
        public LockFlags Flags { get; set; }
        public DateTime? Expires { get; set; }
        public DateTime LockTimestamp { get; set; }
        public string LockGroup { get; set; }
        [JsonIgnore]
        public string SessionId { get; set; }
    }

    public class FileSystemEntry
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Parent { get; set; }
        public string LinkTo { get; set; }
        public EntryType Type { get; set; }
        public DateTime Timestamp { get; set; }
        public LockInfo Lock { get; set; }
        public uint NumContainers { get; set; }
        public uint NumChildren { get; set; }
    }

    public class FieldData
    {
        public string FileId { get; set; }
        public string Version { get; set; }
        public string FieldId { get; set; }
        public string Data { get; set; }
        public int Flags { get; set; }
    }

    public class FolderInfo
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? Modified { get; set; }
        public string ModifiedBy { get; set; }
        public bool StopInheritance { get; set; }
        public string Path { get; set; }
        public string GuidPath { get; set; }
        public int NumFiles { get; set; }
        public int NumFolders { get; set; }
        public FolderField[] Fields { get; set; } = new FolderField[0];
        public LockInfo Lock { get; set; }
        public Dictionary<string, string> Configuration { get; set; }
        public Credential[] Credentials { get; set; }
    }

    /// <summary>A field a folder's files carry.</summary>
    public class FolderField
    {
        public int Position { get; set; }
        public string FieldId { get; set; }
        public int Flags { get; set; }
        public string DefaultValue { get; set; }
    }

    public class FileDataInfo
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? Modified { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? Archived { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public long Size { get; set; }
        public string MaxVersion { get; set; }
        public string Hash { get; set; }
        public string Path { get; set; }
        public string GuidPath { get; set; }
        public FieldData[] FieldData { get; set; }
        public object[] GroupData { get; set; } = new object[0];
        public LockInfo Lock { get; set; }
        public bool OnLastVersion { get; set; }
        public string BinaryVersion { get; set; }
        public Credential[] Credentials { get; set; }
    }

    public class VersionInfo
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public FieldData[] FieldData { get; set; }
        public object[] GroupData { get; set; } = new object[0];
        public string BinaryVersion { get; set; }
    }

    public class MetaField
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Num { get; set; }
        public string Type { get; set; }
        public string Config { get; set; }
        public bool ReadOnly { get; set; }
        public bool ConfigReadOnly { get; set; }
    }

    public class CredObject
    {
        public string Id { get; set; }
        public CredObjectType Type { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Login { get; set; }
        public bool ReadOnly { get; set; }
        public string SourceName { get; set; }
        public string SourceDisplayName { get; set; }
    }

    public class CredRule
    {
        public string ResourceId { get; set; }
        public CredObject Object { get; set; }
        public Credential[] Allowed { get; set; }
        public Credential[] Denied { get; set; }
        public bool Inherited { get; set; }
        public bool Inheritable { get; set; }
        public string SourceName { get; set; }
        public string SourceDisplayName { get; set; }
    }

    public class FileQueryResult
    {
        public FileDataInfo File { get; set; }
        public FileVersionQueryResult[] Versions { get; set; }
    }

    public class FileVersionQueryResult
    {
        public VersionInfo Version { get; set; }
        public Dictionary<string, string> Highlight { get; set; }
    }

    public class Notification
    {
        public NotificationType Type { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }

    /// <summary>A message on the notification socket: type Notification, Ping or Pong.</summary>
    public class SocketMessage
    {
        public string Type { get; set; }
        public object Data { get; set; }
    }
}
