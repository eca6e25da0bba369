/*
 * Plain data classes that System.Text.Json turns into the JSON bodies sent to the server, grouped
 * by the service they address: files, metadata, queries, security and user management. Each class
 * only holds settable properties, and JsonPropertyName fixes the wire key of each one, so the key
 * strings are the contract with the server while the C# names can differ from them. Several
 * requests reuse nested types such as FileSystemEditOptions, FolderInfo or MetaField, which
 * serialize as inner objects whose keys are set by those types. With default serializer settings,
 * unset reference properties are written as null and value types as their defaults, so callers
 * fill every field the server needs before serializing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
    #region File service

    /// <summary>
    /// Holds three plain strings under parent, source and name; nothing in the class checks them,
    /// so a null or empty value reaches the JSON unchanged.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateLinkRequest
    {
        [JsonPropertyName("parent")]
        public string Parent { get; set; }

        [JsonPropertyName("source")]
        public string Source { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Sends a batch of ids in one body; an empty array serializes as [] and a null one as null,
    /// which are different payloads.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetFoldersRequest
    {
        [JsonPropertyName("ids")]
        public string[] Ids { get; set; }
    }

    /// <summary>
    /// Pairs a folder description with edit options; both are nested objects, so their own
    /// attributes decide the inner JSON keys.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ModifyFolderRequest
    {
        [JsonPropertyName("info")]
        public FolderInfo Info { get; set; }

        [JsonPropertyName("options")]
        public FileSystemEditOptions Options { get; set; }
    }

    /// <summary>
    /// How Flags appears in the JSON depends on the GetFilesFlag type and the serializer settings,
    /// not on this class.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetFilesRequest
    {
        [JsonPropertyName("ids")]
        public string[] Ids { get; set; }

        [JsonPropertyName("flags")]
        public GetFilesFlag Flags { get; set; }        
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ModifyFileRequest
    {
        [JsonPropertyName("info")]
        public FileDataInfo Info { get; set; }

        [JsonPropertyName("options")]
        public FileSystemEditOptions Options { get; set; }
    }

    /// <summary>
    /// Version is a string rather than a number, so a value such as 3 goes out quoted as "3".
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetVersionRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetVersionsRequest
    {
        [JsonPropertyName("ids")]
        public string[] Ids { get; set; }
    }

    /// <summary>
    /// IgnoreDeps is a plain bool, so leaving it unset still writes the key, with the value false.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RemoveFileRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("ignoreDeps")]
        public bool IgnoreDeps { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RemoveFolderRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RemoveLinkRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

    }

    /// <summary>
    /// Combines a version description, a keepDate switch and edit options; KeepDate is written as
    /// false when the caller does not set it.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateVersionRequest
    {
        [JsonPropertyName("info")]
        public VersionInfo Info { get; set; }

        [JsonPropertyName("keepDate")]
        public bool KeepDate { get; set; }

        [JsonPropertyName("options")]
        public FileSystemEditOptions Options { get; set; }
    }

    /// <summary>
    /// Names the version by id and version string in the same form as GetVersionRequest, plus edit
    /// options.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RevertToVersionRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; }

        [JsonPropertyName("options")]
        public FileSystemEditOptions Options { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class AddFavoriteRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RemoveFavoriteRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// Types is a single FileSystemEntryType value, unlike the types key in GetObjectsRequest,
    /// which carries an array of CredObjectType.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetFavoritesRequest
    {
        [JsonPropertyName("types")]
        public FileSystemEntryType Types { get; set; }
    }

    /// <summary>
    /// This class and the disable request below serialize to identical JSON with one id, so nothing
    /// in the body itself tells them apart.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class EnableFavoriteChangeNotificationsRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DisableFavoriteChangeNotificationsRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// Nests a whole QueryEntry object, while the remove and get requests below identify a query
    /// only by its id string.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class AddQueryRequest
    {
        [JsonPropertyName("query")]
        public QueryEntry Query { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RemoveQueryRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetQueryRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// Every id in Ids shares the one Destination string and the one Options object; there is no
    /// per-entry target.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CopyEntriesRequest
    {
        [JsonPropertyName("ids")]
        public string[] Ids { get; set; }

        [JsonPropertyName("destination")]
        public string Destination { get; set; }

        [JsonPropertyName("options")]
        public FileSystemEditOptions Options { get; set; }
    }

    /// <summary>
    /// Sends only ids, while DestroyEntriesRequest below also carries ignoreDeps and a comment.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DeleteEntriesRequest
    {
        [JsonPropertyName("ids")]
        public string[] Ids { get; set; }
    }

    /// <summary>
    /// A null Comment is written as null, and IgnoreDeps defaults to false when unset.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DestroyEntriesRequest
    {
        [JsonPropertyName("ids")]
        public string[] Ids { get; set; }

        [JsonPropertyName("ignoreDeps")]
        public bool IgnoreDeps { get; set; }

        [JsonPropertyName("comment")]
        public string Comment { get; set; }
    }

    /// <summary>
    /// The path string is sent as given; the serializer only applies JSON escaping, so a backslash
    /// is written as two backslashes.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ResolvePathRequest
    {
        [JsonPropertyName("path")]
        public string Path { get; set; }
    }

    /// <summary>
    /// ExpirationDate is a non-nullable DateTime, so it is always written as ISO 8601 text; an
    /// unset value goes out as DateTime.MinValue, a Utc value gets a trailing Z and a Local value
    /// gets an offset.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ArchiveFileRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("expirationDate")]
        public DateTime ExpirationDate { get; set; }

        [JsonPropertyName("keepDate")]
        public bool KeepDate { get; set; }

        [JsonPropertyName("options")]
        public FileSystemEditOptions Options { get; set; }
    }

    #endregion

    #region Meta service

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetFieldDataRequest
    {
        [JsonPropertyName("ids")]
        public string[] Ids { get; set; }
    }

    /// <summary>
    /// Nests a full MetaField under field next to the parent id; UpdateFieldDataRequest reuses the
    /// same MetaField type under the key data instead.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateFieldRequest
    {
        [JsonPropertyName("parent")]
        public string Parent { get; set; }

        [JsonPropertyName("field")]
        public MetaField Field { get; set; }
    }

    /// <summary>
    /// Unlike CreateFieldRequest, a group is created from just a name string rather than a nested
    /// object.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateFieldGroupRequest
    {
        [JsonPropertyName("parent")]
        public string Parent { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RemoveFieldRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RemoveFieldGroupRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class UpdateFieldDataRequest
    {
        [JsonPropertyName("data")]
        public MetaField Data { get; set; }
    }

    /// <summary>
    /// Field is a plain string here, not the MetaField object used by the create and update
    /// requests.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetFoldersWithFieldRequest
    {
        [JsonPropertyName("field")]
        public string Field { get; set; }
    }

    #endregion

    #region Query service

    /// <summary>
    /// The query goes out as one string and Options as a JSON object whose keys and values are both
    /// strings; a null dictionary writes null, an empty one writes {}.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class PerformQueryRequest
    {
        [JsonPropertyName("query")]
        public string Query { get; set; }

        [JsonPropertyName("options")]
        public Dictionary<string, string> Options { get; set; }
    }

    #endregion

    #region Security

    /// <summary>
    /// Types is an array, so several CredObjectType values can be asked for under one parent in a
    /// single body.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetObjectsRequest
    {
        [JsonPropertyName("parent")]
        public string Parent { get; set; }

        [JsonPropertyName("types")]
        public CredObjectType[] Types { get; set; }
    }

    /// <summary>
    /// The C# property is Obj, but its wire key is id; JSON built or read by hand has to use id.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetRulesRequest
    {
        [JsonPropertyName("id")]
        public string Obj { get; set; }
    }

    /// <summary>
    /// StopInheritance is a plain bool and always carries true or false, while HideInaccessible is
    /// bool?, so null stays distinct from false; under default settings null is written as an
    /// explicit null.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveRulesRequest
    {
        [JsonPropertyName("id")]
        public string Obj { get; set; }

        [JsonPropertyName("rules")]
        public CredRule[] Rules { get; set; }

        [JsonPropertyName("stopInheritance")]
        public bool StopInheritance { get; set; }

        [JsonPropertyName("hideInaccessible")]
        public bool? HideInaccessible { get; set; }

        [JsonPropertyName("sourceName")]
        public string SourceName { get; set; }

        [JsonPropertyName("sourceDisplayName")]
        public string SourceDisplayName { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetCredentialsRequest
    {
        [JsonPropertyName("id")]
        public string Obj { get; set; }
    }

    /// <summary>
    /// Sends rules with no object id, unlike SaveRulesRequest; the next class uses the same rules
    /// key but with SaveRulesInfo elements.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveServerRulesRequest
    {
        [JsonPropertyName("rules")]
        public CredRule[] Rules { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveCredRulesRequest
    {
        [JsonPropertyName("rules")]
        public SaveRulesInfo[] Rules { get; set; }
    }

    #endregion

    #region User Management

    /// <summary>
    /// Modify and create requests for users share one shape, a nested UserManagementUser under
    /// user, so both bodies look alike on the wire.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ModifyUserRequest
    {
        [JsonPropertyName("user")]
        public UserManagementUser User { get; set; }
    }

    /// <summary>
    /// Users are addressed by the key userID, with ID in capitals, and groups below by groupID in
    /// the same style.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class UnlockUserRequest
    {
        [JsonPropertyName("userID")]
        public string UserID { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DeleteUserRequest
    {
        [JsonPropertyName("userID")]
        public string UserID { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateUserRequest
    {
        [JsonPropertyName("user")]
        public UserManagementUser User { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ModifyGroupRequest
    {
        [JsonPropertyName("group")]
        public UserManagementGroup Group { get; set; }
    }

    /// <summary>
    /// Create and modify both nest the full UserManagementPasswordPolicy under pwdPolicy.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ModifyPasswordPolicyRequest
    {
        [JsonPropertyName("pwdPolicy")]
        public UserManagementPasswordPolicy PwdPolicy { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreatePasswordPolicyRequest
    {
        [JsonPropertyName("pwdPolicy")]
        public UserManagementPasswordPolicy PwdPolicy { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DeleteGroupRequest
    {
        [JsonPropertyName("groupID")]
        public string GroupID { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class CreateGroupRequest
    {
        [JsonPropertyName("group")]
        public UserManagementGroup Group { get; set; }
    }

    /// <summary>
    /// A policy is removed by its name under pwdPolicyName, not by an id as users and groups are.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class DeletePasswordPolicyRequest
    {
        [JsonPropertyName("pwdPolicyName")]
        public string PwdPolicyName { get; set; }
    }

    #endregion
}
