/*
 * Declares the JSON shapes of ServerV2 calls, each class headed by the call it belongs to, mostly
 * results plus a few requests. Plain classes bind camelCase JSON keys to PascalCase properties
 * through JsonPropertyName, so System.Text.Json can read or write them directly. Streaming classes
 * implement IStreamRequest or IStreamResult and carry a Data stream. Every property in the
 * streaming classes is marked JsonIgnore, so System.Text.Json skips them, and their scalar values
 * carry APIQueryValue or APIHeaderValue markers that name a key instead. When a key is absent from
 * the JSON, System.Text.Json leaves the property at its default: null for arrays, strings and
 * objects, false or 0 for value types.
 */
using System.IO;
using System.Reflection;


namespace MelnoTec.DMS.Connection.ServerV2
{
	// Id: GetFavorites

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetFavoritesResult
	{
		/// <summary>
		/// Credentials and Entries come from two separate JSON arrays, and either one is null when
		/// its key is missing.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("credentials")]
		public Credential[] Credentials { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("entries")]
		public FileSystemEntry[] Entries { get; set; }
	}

	// Id: GetChangeNotificationFavorites

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetChangeNotificationFavoritesResult
	{
		/// <summary>
		/// A missing "ids" key leaves Ids null rather than empty, so callers that loop over it need
		/// a null check.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("ids")]
		public string[] Ids { get; set; }
	}

	// Id: GetRecentEdits

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetRecentEditsResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("credentials")]
		public Credential[] Credentials { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("entries")]
		public FileSystemEntry[] Entries { get; set; }
	}

	// Id: AddQuery

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class AddQueryResult
	{
		/// <summary>
		/// The new item's id comes back as a string, not a number.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public string Id { get; set; }
	}

	// Id: GetQueries

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetQuerysResult
	{
		/// <summary>
		/// Each QueryEntry comes from the "entries" array, and the class name GetQuerysResult is
		/// used as it stands.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("entries")]
		public QueryEntry[] Entries { get; set; }
	}

	// Id: ResolvePath

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class ResolvePathResult
	{
		/// <summary>
		/// The "result" key holds a single PathResult object, not an array.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("result")]
		public PathResult Result { get; set; }
	}

	// Id: GetFieldData

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetFieldDataResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("entries")]
		public MetaField[] Entries { get; set; }
	}

	// Id: CreateField

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class CreateFieldResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public string Id { get; set; }
	}

	// Id: CreateFieldGroup

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class CreateFieldGroupResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public string Id { get; set; }
	}

	// Id: GetFoldersWithField

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetFoldersWithFieldResult
	{
		/// <summary>
		/// The singular key "info" maps to an array of FolderInfo.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("info")]
		public FolderInfo[] Info { get; set; }
	}

	// Id: GetObjects

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetObjectsResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("objects")]
		public CredObject[] Objects { get; set; }
	}

	// Id: GetRules

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetRulesResult
	{
		/// <summary>
		/// StopInheritance is a plain bool, so a missing key reads as false.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("stopInheritance")]
		public bool StopInheritance { get; set; }
		/// <summary>
		/// HideInaccessible is nullable, so a missing key (null) can be told apart from an explicit
		/// false.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("hideInaccessible")]
		public bool? HideInaccessible { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("rules")]
		public CredRule[] Rules { get; set; }
	}

	// Id: GetServerRules
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetServerRulesResult
	{
		/// <summary>
		/// This shape has no hideInaccessible member, so any such key in the response is skipped.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("stopInheritance")]
		public bool StopInheritance { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("rules")]
		public CredRule[] Rules { get; set; }
	}

	// Id: GetCredentials

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetCredentialsResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("credentials")]
		public Credential[] Credentials { get; set; }
	}

	// Id: GetAllUser

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetAllUserResult
	{
		/// <summary>
		/// The JSON key "users" binds to the property User, and only the attribute links the two
		/// names.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("users")]
		public UserManagementUser[] User { get; set; }
	}

	// Id: CreateUser

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class CreateUserResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public string Id { get; set; }
	}


	// Id: GetAllGroups

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetAllGroupsResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("groups")]
		public UserManagementGroup[] Groups { get; set; }
	}

	// Id: CreateGroup

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class CreateGroupResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("id")]
		public string Id { get; set; }
	}


	// Id: GetAllPasswordPolicies

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class GetAllPasswordPoliciesResult
	{
		/// <summary>
		/// The JSON key "pwdPolicies" binds to the property PwdPolicy.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("pwdPolicies")]
		public UserManagementPasswordPolicy[] PwdPolicy { get; set; }
	}


	// Id: ScanImport

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class ScanImportResult
	{
		/// <summary>
		/// The key is matched exactly as written, "sucessful", and binds to the property
		/// Sucessfull. Changing either attribute text alters which JSON member is read.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("sucessful")]
		public System.Collections.Generic.List<ScanImportElementResult> Sucessfull { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("failed")]
		public System.Collections.Generic.List<ScanImportElementResult> Failed { get; set; }
		/// <summary>
		/// Invalid is a third list alongside the successful and failed lists, and each holds
		/// ScanImportElementResult items.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("invalid")]
		public System.Collections.Generic.List<ScanImportElementResult> Invalid { get; set; }
	}


	// Id: DownloadFile

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class StreamingDownloadFileRequest
	{
		/// <summary>
		/// JsonIgnore keeps FileId out of any JSON body, so it reaches the call only through its
		/// "id" query marker.
		/// </summary>
		[APIQueryValue("id")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string FileId { get; set; }
		[APIQueryValue("version")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string Version { get; set; }
		/// <summary>
		/// WithHash defaults to false when unset.
		/// </summary>
		[APIQueryValue("withHash")]
		[System.Text.Json.Serialization.JsonIgnore]
		public bool WithHash { get; set; }
	}

	/// <summary>
	/// The download result is the stream itself plus a size read from the "size" header marker.
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class StreamingDownloadFileResult : IStreamResult
	{
		/// <summary>
		/// Size is a long, so lengths above the int limit of 2,147,483,647 bytes still fit.
		/// </summary>
		[APIHeaderValue("size")]
		[System.Text.Json.Serialization.JsonIgnore]
		public long Size { get; set; }
		/// <summary>
		/// The content stream is excluded from JSON handling and carries the file bytes.
		/// </summary>
		[System.Text.Json.Serialization.JsonIgnore]
		public Stream Data { get; set; }
	}


	// Id: CreateFile

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class StreamingCreateFileRequest : IStreamRequest
	{
		[APIQueryValue("name")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string Name { get; set; }
		[APIQueryValue("parent")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string Parent { get; set; }
		[APIQueryValue("withHash")]
		[System.Text.Json.Serialization.JsonIgnore]
		public bool WithHash { get; set; }
		/// <summary>
		/// The field data array is tied to the "metadata" header marker rather than the body, since
		/// the body is the Data stream.
		/// </summary>
		[APIHeaderValue("metadata")]
		[System.Text.Json.Serialization.JsonIgnore]
		public FieldData[] Metadata { get; set; }
		/// <summary>
		/// EditOptionFlags is an int bit set that stays 0 when the caller sets nothing.
		/// </summary>
		[APIHeaderValue("editOptionFlags")]
		[System.Text.Json.Serialization.JsonIgnore]
		public int EditOptionFlags { get; set; }
		/// <summary>
		/// Created is nullable, so an unset time stays null instead of DateTime.MinValue.
		/// </summary>
		[APIHeaderValue("created")]
		[System.Text.Json.Serialization.JsonIgnore]
		public System.DateTime? Created { get; set; }
		[APIHeaderValue("createdBy")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string CreatedBy { get; set; }
		[APIHeaderValue("modified")]
		[System.Text.Json.Serialization.JsonIgnore]
		public System.DateTime? Modified { get; set; }
		[APIHeaderValue("modifiedBy")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string ModifiedBy { get; set; }
		/// <summary>
		/// Data holds the content of the new file, while name and parent travel as query markers.
		/// </summary>
		[System.Text.Json.Serialization.JsonIgnore]
		public Stream Data { get; set; }
	}


	// Id: UpdateFile

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class StreamingUpdateFileRequest : IStreamRequest
	{
		/// <summary>
		/// The file to update is named by the "id" query marker, and its new content is in Data.
		/// </summary>
		[APIQueryValue("id")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string Id { get; set; }
		[APIQueryValue("withHash")]
		[System.Text.Json.Serialization.JsonIgnore]
		public bool WithHash { get; set; }
		[APIHeaderValue("editOptionFlags")]
		[System.Text.Json.Serialization.JsonIgnore]
		public int EditOptionFlags { get; set; }
		[System.Text.Json.Serialization.JsonIgnore]
		public Stream Data { get; set; }
	}

	// Id: ImportRepository

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class StreamingImportRepositoryRequest : IStreamRequest
	{
		[APIHeaderValue("parentId")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string ParentId { get; set; }
		/// <summary>
		/// Password is tied to the "password" header marker, next to parentId, and the repository
		/// itself is in Data.
		/// </summary>
		[APIHeaderValue("password")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string Password { get; set; }
		[System.Text.Json.Serialization.JsonIgnore]
		public Stream Data { get; set; }
	}



	// Id: DownloadMulti
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class StreamingDownloadMultiRequest
	{
		/// <summary>
		/// Unlike the other download request, this one sends its ids as a JSON "ids" array, not as
		/// query markers.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("ids")]
		public string[] Ids { get; set; }
	}

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class StreamingDownloadMultiResult : IStreamResult
	{
		/// <summary>
		/// RawSize is read from the "rawSize" header marker, while the combined content arrives in
		/// Data.
		/// </summary>
		[APIHeaderValue("rawSize")]
		[System.Text.Json.Serialization.JsonIgnore]
		public long RawSize { get; set; }
		[System.Text.Json.Serialization.JsonIgnore]
		public Stream Data { get; set; }
	}


	// Id: OcrFile

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class OcrFileRequest
	{
		/// <summary>
		/// The only property is JsonIgnore, so System.Text.Json serializes this class to an empty
		/// object, {}, and the id travels only as a query marker.
		/// </summary>
		[APIQueryValue("id")]
		[System.Text.Json.Serialization.JsonIgnore]
		public string Id { get; set; }
	}


	// Id: CompleteQuery

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class QueryEnd
	{
		/// <summary>
		/// HasMore reads as false when the key is missing.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("hasMore")]
		public bool HasMore { get; set; }
	}


	// Id: QueryFiles
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class FileQueryResult
	{
		/// <summary>
		/// Each query hit pairs one file's info with the versions that matched.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("file")]
		public FileDataInfo File { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("versions")]
		public FileVersionQueryResult[] Versions { get; set; }
	}

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class FileVersionQueryResult
	{
		[System.Text.Json.Serialization.JsonPropertyName("version")]
		public VersionInfo Version { get; set; }
		/// <summary>
		/// System.Text.Json reads this dictionary from a JSON object whose values must all be
		/// strings, and a non-string value makes deserialization throw.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("highlight")]
		public System.Collections.Generic.Dictionary<string, string> Highlight { get; set; }
	}

	// Id: GetConfiguration
	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class ConfigurationPart
	{
		/// <summary>
		/// Each part groups its configs under one groupId.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("groupId")]
		public string GroupId { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("configs")]
		public ConfigurationPartConfig[] Configs { get; set; }
	}

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class ConfigurationPartConfig
	{
		/// <summary>
		/// Position is an int, so a missing key reads as 0.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("position")]
		public int Position { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("displayName")]
		public string DisplayName { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("credentialIds")]
		public string[] CredentialIds { get; set; }
		/// <summary>
		/// JsonString arrives as a plain string, and System.Text.Json does not parse its contents,
		/// so any structure inside has to be read separately.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("jsonString")]
		public string JsonString { get; set; }
	}

	// Id: GetDashboard

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class DashboardEntry : DashboardEntryBase
	{
		/// <summary>
		/// DashboardEntry adds Data, IdStr and a sort string on top of DashboardEntryBase.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("data")]
		public DashboardEntryData Data { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("idStr")]
		public string IdStr { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("applicationTitleSortString")]
		public string ApplicationTitleSortString { get; set; }
	}

	// Id: GetDashboardOData

	[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	class ODataDashboardEntry : DashboardEntryBase
	{
		/// <summary>
		/// The OData variant has the same sort string and Data as DashboardEntry but no IdStr.
		/// </summary>
		[System.Text.Json.Serialization.JsonPropertyName("applicationTitleSortString")]
		public string ApplicationTitleSortString { get; set; }
		[System.Text.Json.Serialization.JsonPropertyName("data")]
		public DashboardEntryData Data { get; set; }
	}
}
