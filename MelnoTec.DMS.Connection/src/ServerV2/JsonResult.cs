/*
 * Plain classes that System.Text.Json fills from the server's JSON replies; each JsonPropertyName
 * key has to match the key the server sends. A key missing from a reply leaves its property at the
 * default, null for strings, arrays and objects and zero for numbers, so consumers cannot assume
 * any field is filled. Several results share a shape, such as the entry lists paired with
 * credentials or the lock outcomes split into successed and failed arrays, yet each is its own
 * type. DataResult<T> wraps any payload under a single data key, so one generic class covers every
 * reply of that form.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
    /// <summary>
    /// MinServerAPI and MaxServerAPI are uint, so a negative number or one above 4294967295 in the
    /// reply makes deserialization throw a JsonException rather than wrap; absent keys leave them
    /// 0.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetServerResult
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonPropertyName("minServerAPI")]
        public uint MinServerAPI { get; set; }

        [JsonPropertyName("maxServerAPI")]
        public uint MaxServerAPI { get; set; }

        [JsonPropertyName("loginFeatures")]
        public ServerLoginFeatures LoginFeatures { get; set; }

        [JsonPropertyName("serverName")]
        public string ServerName { get; set; }

        [JsonPropertyName("oidcDiscoveryPath")]
        public string OIDCDiscoveryPath { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class WebSocketResult
    {
        [JsonPropertyName("webSocketId")]
        public string WebSocketId { get; set; }
    }

    /// <summary>
    /// Generic envelope: reading {"data": ["a","b"]} as DataResult&lt;string[]&gt; puts the
    /// two-element array in Data, and a reply without data leaves Data at default(T), null for
    /// reference types or zero for numbers.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DataResult<T>
    {
        [JsonPropertyName("data")]
        public T Data { get; set; }
    }

    /// <summary>
    /// The three parts are independent keys, so any of them can be null while the others are
    /// filled.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetServerInformationResult
    {
        [JsonPropertyName("states")]
        public ServerInformationValue[] States { get; set; }

        [JsonPropertyName("impersonalisationTokens")]
        public ImpersonalisationToken[] ImpersonalisationTokens { get; set; }

        [JsonPropertyName("configuration")]
        public ServerConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// Describes a whole session after a password change, from the LoginResultType outcome to ids,
    /// configuration, plugin settings and a token; keys absent from the reply stay null or 0, so
    /// nothing here ties their presence to the value of Result.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ChangePasswordResult
    {
        [JsonPropertyName("result")]
        public LoginResultType Result { get; set; }

        [JsonPropertyName("serverAPIVersion")]
        public uint ServerAPIVersion { get; set; }

        [JsonPropertyName("sessionId")]
        public string SessionID { get; set; }

        [JsonPropertyName("serverUserId")]
        public string ServerUserID { get; set; }

        [JsonPropertyName("configuration")]
        public ServerConfiguration Configuration { get; set; }

        [JsonPropertyName("serverClientName")]
        public string ServerClientName { get; set; }

        [JsonPropertyName("passwordPolicy")]
        public UserManagementPasswordPolicy PasswordPolicy { get; set; }

        [JsonPropertyName("sessionUserName")]
        public string SessionUserName { get; set; }

        [JsonPropertyName("sessionUserDisplayName")]
        public string SessionUserDisplayName { get; set; }

        [JsonPropertyName("pluginConfig")]
        public PluginConfiguration[] PluginConfig { get; set; }

        /// <summary>
        /// Arrives as a raw string, not a parsed object, so any structure inside it has to be
        /// parsed separately.
        /// </summary>
        [JsonPropertyName("clientConfiguration")]
        public string ClientConfiguration { get; set; }

        [JsonPropertyName("mailConfiguration")]
        public MailConfiguration MailConfiguration { get; set; }

        [JsonPropertyName("secondFactorInfo")]
        public SecondFactorInfo SecondFactorInfo { get; set; }

        [JsonPropertyName("token")]
        public string Token { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateImpersonalisationTokenResult
    {
        [JsonPropertyName("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// Returns the outcome plus a name, display name and configuration, a subset of the fields
    /// ChangePasswordResult holds.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ImpersonateResult
    {
        [JsonPropertyName("result")]
        public LoginResultType Result { get; set; }

        [JsonPropertyName("userName")]
        public string UserName { get; set; }

        [JsonPropertyName("userDisplayName")]
        public string UserDisplayName { get; set; }

        [JsonPropertyName("configuration")]
        public ServerConfiguration Configuration { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetSavedLoginsResult
    {
        [JsonPropertyName("logins")]
        public SavedLoginInfo[] Logins { get; set; }
    }

    /// <summary>
    /// Parts is a typed array, while Configurations is a string-to-string map; a non-string value
    /// in that map, such as a number, makes deserialization throw.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetConfigurationPartsResult
    {
        [JsonPropertyName("parts")]
        public ConfigurationPart[] Parts { get; set; }

        [JsonPropertyName("configurations")]
        public Dictionary<string, string> Configurations { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetMailConfigurationResult
    {
        [JsonPropertyName("configuration")]
        public MailConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// Reset and confirm both return a ServerConfiguration, while the init result between them
    /// returns SecondFactorInfo instead.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ResetTwoFactorAuthResult
    {
        [JsonPropertyName("configuration")]
        public ServerConfiguration Configuration { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class InitTwoFactorAuthResult
    {
        [JsonPropertyName("secondFactorInfo")]
        public SecondFactorInfo SecondFactorInfo { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ConfirmTwoFactorAuthResult
    {
        [JsonPropertyName("configuration")]
        public ServerConfiguration Configuration { get; set; }
    }

    /// <summary>
    /// This class and the next two share identical keys but are separate types, so changing one
    /// leaves the others untouched; either array can be null when its key is missing.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetChildEntriesResult
    {
        [JsonPropertyName("credentials")]
        public Credential[] Credentials { get; set; }

        [JsonPropertyName("entries")]
        public FileSystemEntry[] Entries { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetLockedEntriesResult
    {
        [JsonPropertyName("credentials")]
        public Credential[] Credentials { get; set; }

        [JsonPropertyName("entries")]
        public FileSystemEntry[] Entries { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetEntriesResult
    {
        [JsonPropertyName("credentials")]
        public Credential[] Credentials { get; set; }

        [JsonPropertyName("entries")]
        public FileSystemEntry[] Entries { get; set; }
    }

    /// <summary>
    /// Splits the outcome into successed and failed arrays, so one reply can report some entries
    /// locked and others not; the key successed must stay spelled exactly as the server sends it.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class AcquireLockResult
    {
        [JsonPropertyName("successed")]
        public FileSystemEntry[] Successed { get; set; }

        [JsonPropertyName("failed")]
        public FileSystemEntry[] Failed { get; set; }
    }

    /// <summary>
    /// Same shape and keys as AcquireLockResult, kept as its own type.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ReleaseLockResult
    {
        [JsonPropertyName("successed")]
        public FileSystemEntry[] Successed { get; set; }

        [JsonPropertyName("failed")]
        public FileSystemEntry[] Failed { get; set; }
    }

    /// <summary>
    /// Each of the three create results returns only the new id string.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateFileResult
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateLinkResult
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateFolderResult
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// Info is an array here, while ModifyFolderRequest sends a single FolderInfo under the same
    /// key name.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetFoldersResult
    {
        [JsonPropertyName("info")]
        public FolderInfo[] Info { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetFilesResult
    {
        [JsonPropertyName("info")]
        public FileDataInfo[] Info { get; set; }
    }

    /// <summary>
    /// Holds one VersionInfo under version, whereas GetVersionsResult below uses the key versions
    /// and an array.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetVersionResult
    {
        [JsonPropertyName("version")]
        public VersionInfo Version { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetVersionsResult
    {
        [JsonPropertyName("versions")]
        public VersionInfo[] Versions { get; set; }
    }
}
