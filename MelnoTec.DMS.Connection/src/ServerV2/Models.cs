/*
 * Data classes that System.Text.Json fills from the server's JSON and writes back to it, one class
 * per kind of payload. They cover folders and files with their locks, field values, subfile links
 * and versions, plus login, token, configuration and user-management records. Each property binds
 * to a fixed JSON name through JsonPropertyName, so the C# name and the wire name can differ.
 * Folder and file records embed LockInfo, Credential and field arrays, and files and versions
 * share the FieldData and GroupData shapes. The classes hold no logic and no initializers, so
 * anything absent from the JSON stays null, zero or false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

using MelnoTec.Common.Base;
using MelnoTec.DMS.PAC;

using Microsoft.OData.Client;


namespace MelnoTec.DMS.Connection.ServerV2
{
	/// <summary>
	/// Lock state of a folder or file; the same shape is embedded in FolderInfo and FileDataInfo
	/// under "lock".
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class LockInfo
	{
		[JsonPropertyName("lockedBy")]
		public string LockedBy { get; set; }

		[JsonPropertyName("lockId")]
		public string LockId { get; set; }

		[JsonPropertyName("flags")]
		public LockFlags Flags { get; set; }

		/// <summary>
		/// Nullable, so a JSON null is accepted here; LockTimestamp below is a plain DateTime, and
		/// System.Text.Json throws a JsonException if the server sends null for it.
		/// </summary>
		[JsonPropertyName("expires")]
		public DateTime? Expires { get; set; }

		[JsonPropertyName("lockTimestamp")]
		public DateTime LockTimestamp { get; set; }

		[JsonPropertyName("lockGroup")]
		public string LockGroup { get; set; }
	}

	/// <summary>
	/// Folder record with audit stamps, child counts, field definitions, lock, a per-folder string
	/// map and credentials.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class FolderInfo
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("id")]
		public string Id { get; set; }

		/// <summary>
		/// Created is non-nullable while Modified is nullable, so a null "modified" reads as null,
		/// whereas a missing "created" leaves DateTime.MinValue.
		/// </summary>
		[JsonPropertyName("created")]
		public DateTime Created { get; set; }

		[JsonPropertyName("createdBy")]
		public string CreatedBy { get; set; }

		[JsonPropertyName("createdOnBehalfOf")]
		public string CreatedOnBehalfOf { get; set; }

		[JsonPropertyName("modified")]
		public DateTime? Modified { get; set; }

		[JsonPropertyName("modifiedBy")]
		public string ModifiedBy { get; set; }

		[JsonPropertyName("modifiedOnBehalfOf")]
		public string ModifiedOnBehalfOf { get; set; }

		[JsonPropertyName("stopInheritance")]
		public bool StopInheritance { get; set; }

		[JsonPropertyName("hideInaccessible")]
		public bool HideInaccessible { get; set; }

		[JsonPropertyName("path")]
		public string Path { get; set; }

		/// <summary>
		/// Second path form next to Path; PathResult carries the same displayPath/guidPath pair
		/// plus an id.
		/// </summary>
		[JsonPropertyName("guidPath")]
		public string GuidPath { get; set; }

		[JsonPropertyName("numFiles")]
		public int NumFiles { get; set; }

		[JsonPropertyName("numFolders")]
		public int NumFolders { get; set; }

		[JsonPropertyName("fields")]
		public FolderField[] Fields { get; set; }

		[JsonPropertyName("lock")]
		public LockInfo Lock { get; set; }

		/// <summary>
		/// Values must be JSON strings; with default serializer options a number or boolean inside
		/// this object makes deserialization fail rather than being converted.
		/// </summary>
		[JsonPropertyName("configuration")]
		public Dictionary<string, string> Configuration { get; set; }

		[JsonPropertyName("credentials")]
		public Credential[] Credentials { get; set; }

		[JsonPropertyName("automaticOCR")]
		public bool AutomaticOCR { get; set; }

		[JsonPropertyName("createVersionCreate")]
		public bool CreateVersionCreate { get; set; }

		[JsonPropertyName("createVersionCheckin")]
		public bool CreateVersionCheckin { get; set; }
	}

	/// <summary>
	/// One field definition attached to a folder, ordered by Position; FieldData entries on files
	/// and versions also carry a FieldId.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class FolderField
	{
		[JsonPropertyName("")]
		public string FolderId { get; set; }

		[JsonPropertyName("position")]
		public int Position { get; set; }

		[JsonPropertyName("fieldId")]
		public string FieldId { get; set; }

		[JsonPropertyName("flags")]
		public FieldFlags Flags { get; set; }

		/// <summary>
		/// The JSON key is "defaultValue", not the property name, so renaming the property leaves
		/// the payload unchanged while changing the attribute string does not.
		/// </summary>
		[JsonPropertyName("defaultValue")]
		public string StandardValue { get; set; }
	}

	/// <summary>
	/// Current state of one file: audit stamps for creation, modification, archiving and import, an
	/// optional expiration date, size, hash, paths, field values, subfile links, lock and
	/// credentials.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class FileDataInfo
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonPropertyName("created")]
		public DateTime Created { get; set; }

		[JsonPropertyName("createdBy")]
		public string CreatedBy { get; set; }

		[JsonPropertyName("createdOnBehalfOf")]
		public string CreatedOnBehalfOf { get; set; }

		[JsonPropertyName("modified")]
		public DateTime? Modified { get; set; }

		[JsonPropertyName("modifiedBy")]
		public string ModifiedBy { get; set; }

		[JsonPropertyName("modifiedOnBehalfOf")]
		public string ModifiedOnBehalfOf { get; set; }

		[JsonPropertyName("archived")]
		public DateTime? Archived { get; set; }

		[JsonPropertyName("archivedBy")]
		public string ArchivedBy { get; set; }

		[JsonPropertyName("archivedOnBehalfOf")]
		public string ArchivedOnBehalfOf { get; set; }

		[JsonPropertyName("imported")]
		public DateTime? Imported { get; set; }

		[JsonPropertyName("importedBy")]
		public string ImportedBy { get; set; }

		[JsonPropertyName("importedOnBehalfOf")]
		public string ImportedOnBehalfOf { get; set; }

		[JsonPropertyName("expirationDate")]
		public DateTime? ExpirationDate { get; set; }

		/// <summary>
		/// Held as a long, so sizes beyond int.MaxValue, about 2 GiB, deserialize without overflow.
		/// </summary>
		[JsonPropertyName("size")]
		public long Size { get; set; }

		[JsonPropertyName("maxVersion")]
		public string MaxVersion { get; set; }

		[JsonPropertyName("hash")]
		public string Hash { get; set; }

		[JsonPropertyName("path")]
		public string Path { get; set; }

		[JsonPropertyName("guidPath")]
		public string GuidPath { get; set; }

		[JsonPropertyName("fieldData")]
		public FieldData[] FieldData { get; set; }

		/// <summary>
		/// Links from this file to subfiles; each GroupData entry names both ends by id and
		/// version.
		/// </summary>
		[JsonPropertyName("groupData")]
		public GroupData[] GroupData { get; set; }

		[JsonPropertyName("lock")]
		public LockInfo Lock { get; set; }

		[JsonPropertyName("onLastVersion")]
		public bool OnLastVersion { get; set; }

		[JsonPropertyName("binaryVersion")]
		public string BinaryVersion { get; set; }

		[JsonPropertyName("additionalInformation")]
		public string AdditionalInformation { get; set; }

		[JsonPropertyName("credentials")]
		public Credential[] Credentials { get; set; }

		/// <summary>
		/// Plain bool, so when the key is absent from the JSON it reads as false.
		/// </summary>
		[JsonPropertyName("accessDenied")]
		public bool AccessDenied { get; set; }
	}

	/// <summary>
	/// One stored version of a file; it repeats the audit, size, hash, field and subfile data of
	/// FileDataInfo but has no lock, paths or credentials.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class VersionInfo
	{
		[JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonPropertyName("version")]
		public string Version { get; set; }

		[JsonPropertyName("created")]
		public DateTime Created { get; set; }

		[JsonPropertyName("createdBy")]
		public string CreatedBy { get; set; }

		[JsonPropertyName("createdOnBehalfOf")]
		public string CreatedOnBehalfOf { get; set; }

		[JsonPropertyName("imported")]
		public DateTime? Imported { get; set; }

		[JsonPropertyName("importedBy")]
		public string ImportedBy { get; set; }

		[JsonPropertyName("importedOnBehalfOf")]
		public string ImportedOnBehalfOf { get; set; }

		[JsonPropertyName("size")]
		public long Size { get; set; }

		[JsonPropertyName("hash")]
		public string Hash { get; set; }

		[JsonPropertyName("fieldData")]
		public FieldData[] FieldData { get; set; }

		[JsonPropertyName("groupData")]
		public GroupData[] GroupData { get; set; }

		[JsonPropertyName("binaryVersion")]
		public string BinaryVersion { get; set; }
	}

	/// <summary>
	/// Value of one field for one file at one version; FileId and Version name the owner, which
	/// lets the same shape serve both FileDataInfo and VersionInfo.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class FieldData
	{
		[JsonPropertyName("fileId")]
		public string FileId { get; set; }

		[JsonPropertyName("version")]
		public string Version { get; set; }

		[JsonPropertyName("fieldId")]
		public string FieldId { get; set; }

		[JsonPropertyName("data")]
		public string Data { get; set; }

		[JsonPropertyName("flags")]
		public FieldDataFlags Flags { get; set; }
	}

	/// <summary>
	/// Link from a file version to a subfile version, with Deleted, DeletedBy and DeletedOnBehalfOf
	/// stamps and its own flags.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class GroupData
	{
		[JsonPropertyName("fileId")]
		public string FileId { get; set; }

		[JsonPropertyName("version")]
		public string Version { get; set; }

		[JsonPropertyName("subfileId")]
		public string SubfileId { get; set; }

		[JsonPropertyName("subfileVersion")]
		public string SubfileVersion { get; set; }

		[JsonPropertyName("deleted")]
		public DateTime? Deleted { get; set; }

		[JsonPropertyName("deletedBy")]
		public string DeletedBy { get; set; }

		[JsonPropertyName("deletedOnBehalfOf")]
		public string DeletedOnBehalfOf { get; set; }

		[JsonPropertyName("lastName")]
		public string LastName { get; set; }

		[JsonPropertyName("flags")]
		public SubfileFlags Flags { get; set; }
	}

	/// <summary>
	/// Named archive period kept as three separate counts, since a TimeSpan cannot express months
	/// or years, whose length in days varies; a period of one year and six months arrives as Years
	/// 1, Months 6, Days 0.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ArchiveTimespan
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("days")]
		public int Days { get; set; }

		[JsonPropertyName("months")]
		public int Months { get; set; }

		[JsonPropertyName("years")]
		public int Years { get; set; }
	}

	/// <summary>
	/// Token record with the requester, application and an expiry; Expires is non-nullable, so a
	/// JSON null there makes deserialization throw.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ImpersonalisationToken
	{
		[JsonPropertyName("token")]
		public string Token { get; set; }

		[JsonPropertyName("requesterName")]
		public string RequesterName { get; set; }

		[JsonPropertyName("requesterDisplayName")]
		public string RequesterDisplayName { get; set; }

		[JsonPropertyName("applicationName")]
		public string ApplicationName { get; set; }

		[JsonPropertyName("expires")]
		public DateTime Expires { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class PathResult
	{
		[JsonPropertyName("displayPath")]
		public string DisplayPath { get; set; }

		[JsonPropertyName("guidPath")]
		public string GuidPath { get; set; }

		[JsonPropertyName("id")]
		public string Id { get; set; }
	}

	/// <summary>
	/// Values is an open string map; nothing in this class ties particular keys to a given Type.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class Notification
	{
		[JsonPropertyName("type")]
		public NotificationType Type { get; set; }

		[JsonPropertyName("values")]
		public Dictionary<string, string> Values { get; set; }
	}

	/// <summary>
	/// Server-wide settings: a count of version fields to display, the default version increment as
	/// a string, the archive periods on offer, permission names and a string map.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ServerConfiguration
	{
		[JsonPropertyName("displayedVersionFields")]
		public int DisplayedVersionFields { get; set; }

		[JsonPropertyName("defaultVersionIncrement")]
		public string DefaultVersionIncrement { get; set; }

		[JsonPropertyName("archiveTimespans")]
		public ArchiveTimespan[] ArchiveTimespans { get; set; }

		[JsonPropertyName("permissions")]
		public string[] Permissions { get; set; }

		[JsonPropertyName("configuration")]
		public Dictionary<string, string> Configuration { get; set; }
	}

	/// <summary>
	/// Group entry extending UserManagementEntity with two string arrays; with no initializers, a
	/// group whose JSON omits them has null here rather than empty arrays.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class UserManagementGroup : UserManagementEntity
	{
		[JsonPropertyName("childUsers")]
		public string[] ChildUsers { get; set; }

		[JsonPropertyName("childGroups")]
		public string[] ChildGroups { get; set; }
	}

	/// <summary>
	/// Password policy values, all uint; System.Text.Json rejects a negative JSON number for a uint
	/// with a JsonException, so only zero or positive values load.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class UserManagementPasswordPolicy
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("description")]
		public string Description { get; set; }

		[JsonPropertyName("maxLength")]
		public uint MaxLength { get; set; }

		[JsonPropertyName("minLength")]
		public uint MinLength { get; set; }

		[JsonPropertyName("maxLifetime")]
		public uint MaxLifetime { get; set; }

		[JsonPropertyName("minLifetime")]
		public uint MinLifetime { get; set; }

		/// <summary>
		/// Several members of this class carry wire names that differ from their property names,
		/// and serialization follows the attribute string, not the C# name.
		/// </summary>
		[JsonPropertyName("comareLastPasswords")]
		public uint CompareLastPasswords { get; set; }

		[JsonPropertyName("compareUserDataLength")]
		public uint CompareUserDataLenth { get; set; }

		[JsonPropertyName("lockoutDuration")]
		public uint LockoutDuration { get; set; }

		[JsonPropertyName("lockoutObservationWindow")]
		public uint LockoutObservationWindow { get; set; }

		[JsonPropertyName("maxFailedAttemps")]
		public uint MaxFailedAttemps { get; set; }

		[JsonPropertyName("minCHarTypes")]
		public uint MinCharTypes { get; set; }

		[JsonPropertyName("compareDictionaryLength")]
		public uint CompareDictionaryLength { get; set; }

	}

	/// <summary>
	/// One remembered login with first and last use times; State is a nullable enum, so a null
	/// "state" reads as null instead of the enum's zero value.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SavedLoginInfo
	{
		[JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonPropertyName("deviceDisplay")]
		public string DeviceDisplay { get; set; }

		[JsonPropertyName("firstLogin")]
		public DateTime? FirstLogin { get; set; }

		[JsonPropertyName("lastLogin")]
		public DateTime? LastLogin { get; set; }

		[JsonPropertyName("state")]
		public SavedLoginState? State { get; set; }
	}

	/// <summary>
	/// Two language values as plain strings, one for the client and one for the application; no
	/// format is checked here.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)] 
	internal class LanguageSettings
	{
		[JsonPropertyName("clientLanguage")]
		public string ClientLanguage { get; set; }

		[JsonPropertyName("applicationLanguage")]
		public string ApplicationLanguage { get; set; }
	}

	/// <summary>
	/// Payload carrying credential rules for one object, whose identifier binds to the JSON key
	/// "id" through the property Object.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SaveRulesInfo
	{
		[JsonPropertyName("id")]
		public string Object { get; set; }

		[JsonPropertyName("rules")]
		public CredRule[] Rules { get; set; }

		[JsonPropertyName("stopInheritance")]
		public bool StopInheritance { get; set; }

		/// <summary>
		/// Nullable, unlike StopInheritance, so it can be left unset, while a plain bool always
		/// holds true or false.
		/// </summary>
		[JsonPropertyName("hideInaccessible")]
		public bool? HideInaccessible { get; set; }

		[JsonPropertyName("sourceName")]
		public string SourceName { get; set; }

		[JsonPropertyName("sourceDisplayName")]
		public string SourceDisplayName { get; set; }
	}

	/// <summary>
	/// Mail settings: an array of SMTP configurations plus an open string map for extra values.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class MailConfiguration
	{
		[JsonPropertyName("smtpConfigurations")]
		public SmtpConfiguration[] SmtpConfigurations { get; set; }

		[JsonPropertyName("additionalData")]
		public Dictionary<string, string> AdditionalData { get; set; }
	}
}
