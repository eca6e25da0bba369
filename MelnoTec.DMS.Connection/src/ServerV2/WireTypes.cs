using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	/// <summary>
	/// Wire twins of the client types in MelnoTec.DMS.Connection.Types, as the server sends and
	/// reads them (camel-case JSON keys). ServerRESTTypeConversions maps them member by member.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class FileSystemEntry
	{
		/// <summary>
		/// The attribute fixes the key whatever the C# name or naming policy. Matching is
		/// case-sensitive unless the serializer options say otherwise.
		/// </summary>
		[JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("parent")]
		public string Parent { get; set; }

		[JsonPropertyName("linkTo")]
		public string LinkTo { get; set; }

		/// <summary>
		/// Unless the serializer options add a string enum converter, this is read and written as
		/// the enum's underlying number.
		/// </summary>
		[JsonPropertyName("type")]
		public FileSystemEntryType Type { get; set; }

		/// <summary>
		/// A JSON null here throws, since DateTime is not nullable, and a missing key leaves
		/// DateTime.MinValue. The text must be ISO 8601. A value with an offset is read as local
		/// time, and one ending in Z is read as UTC.
		/// </summary>
		[JsonPropertyName("timestamp")]
		public DateTime Timestamp { get; set; }

		[JsonPropertyName("lock")]
		public LockInfo Lock { get; set; }

		/// <summary>
		/// This is unsigned, so a negative count in the JSON makes deserialization throw instead of
		/// wrapping.
		/// </summary>
		[JsonPropertyName("numContainers")]
		public uint NumContainers { get; set; }

		[JsonPropertyName("numChildren")]
		public uint NumChildren { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class MetaField
	{
		[JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("num")]
		public int Num { get; set; }

		[JsonPropertyName("type")]
		public string Type { get; set; }

		[JsonPropertyName("config")]
		public string Config { get; set; }

		[JsonPropertyName("readOnly")]
		public bool ReadOnly { get; set; }

		[JsonPropertyName("configReadOnly")]
		public bool ConfigReadOnly { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class UserManagementEntity
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonPropertyName("parentGroups")]
		public string[] ParentGroups { get; set; }

		[JsonPropertyName("description")]
		public string Description { get; set; }

		/// <summary>
		/// Every value must be a JSON string or null. A number or object in the map makes
		/// deserialization throw.
		/// </summary>
		[JsonPropertyName("entityAttributes")]
		public Dictionary<string, string> EntityAttributes { get; set; }

		[JsonPropertyName("customIds")]
		public UserManagementCustomId[] CustomIds { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class UserManagementCustomId
	{
		[JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonPropertyName("sourceName")]
		public string SourceName { get; set; }

		[JsonPropertyName("sourceDisplayName")]
		public string SourceDisplayName { get; set; }
	}

	/// <summary>
	/// Locked is nullable: a server that does not send it reads as not locked.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class UserManagementUser : UserManagementEntity
	{
		[JsonPropertyName("forename")]
		public string Forename { get; set; }

		[JsonPropertyName("surname")]
		public string Surname { get; set; }

		[JsonPropertyName("displayName")]
		public string DisplayName { get; set; }

		[JsonPropertyName("passwordPolicyName")]
		public string PasswordPolicyName { get; set; }

		/// <summary>
		/// A missing key reads as false, so a user sent without this flag maps as disabled.
		/// </summary>
		[JsonPropertyName("enabled")]
		public bool Enabled { get; set; }

		[JsonPropertyName("passwordChangeForced")]
		public bool PasswordChangeForced { get; set; }

		[JsonPropertyName("passwordChangeDenied")]
		public bool PasswordChangeDenied { get; set; }

		/// <summary>
		/// As with FileSystemEntry.Timestamp, a missing key leaves DateTime.MinValue and a JSON
		/// null throws.
		/// </summary>
		[JsonPropertyName("expires")]
		public DateTime Expires { get; set; }

		[JsonPropertyName("password")]
		public string Password { get; set; }

		[JsonPropertyName("locked")]
		public bool? Locked { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ServerInformationValue
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("currentValue")]
		public string CurrentValue { get; set; }

		[JsonPropertyName("allowedValue")]
		public string AllowedValue { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class PluginConfiguration
	{
		[JsonPropertyName("plugIn")]
		public string PlugIn { get; set; }

		[JsonPropertyName("key")]
		public string Key { get; set; }

		[JsonPropertyName("value")]
		public string Value { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SecondFactorInfo
	{
		[JsonPropertyName("key")]
		public string Key { get; set; }

		[JsonPropertyName("url")]
		public string Url { get; set; }

		[JsonPropertyName("userName")]
		public string UserName { get; set; }

		[JsonPropertyName("userDisplayName")]
		public string UserDisplayName { get; set; }
	}

	/// <summary>
	/// Key data of a device sent with a login: a public key for challenge-response logins, or only
	/// the device id when the device is remembered without a key.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ChallengeResponseData
	{
		[JsonPropertyName("publicKey")]
		public string PublicKey { get; set; }

		[JsonPropertyName("keyId")]
		public string KeyId { get; set; }

		[JsonPropertyName("description")]
		public string Description { get; set; }

		[JsonPropertyName("deviceId")]
		public string DeviceId { get; set; }
	}

	/// <summary>
	/// Common members of a dashboard entry (see IDashboardEntry); the data part is added by the
	/// derived entry types.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class DashboardEntryBase
	{
		/// <summary>
		/// The id is a JSON number here, unlike the string ids of the other types. A quoted id
		/// throws unless the serializer options allow numbers in strings.
		/// </summary>
		[JsonPropertyName("id")]
		public long Id { get; set; }

		[JsonPropertyName("language")]
		public string Language { get; set; }

		[JsonPropertyName("key")]
		public string Key { get; set; }

		[JsonPropertyName("application")]
		public string Application { get; set; }

		[JsonPropertyName("applicationSortOrder")]
		public int ApplicationSortOrder { get; set; }

		[JsonPropertyName("applicationSortString")]
		public string ApplicationSortString { get; set; }

		[JsonPropertyName("title")]
		public string Title { get; set; }

		[JsonPropertyName("titleSortOrder")]
		public int TitleSortOrder { get; set; }

		[JsonPropertyName("titleSortString")]
		public string TitleSortString { get; set; }

		[JsonPropertyName("description")]
		public string Description { get; set; }

		[JsonPropertyName("showFrom")]
		public DateTime ShowFrom { get; set; }

		/// <summary>
		/// Unlike ShowFrom, this is nullable, so an absent or null date stays null instead of
		/// becoming DateTime.MinValue.
		/// </summary>
		[JsonPropertyName("displayDate")]
		public DateTime? DisplayDate { get; set; }

		[JsonPropertyName("notifyFrom")]
		public DateTime? NotifyFrom { get; set; }

		[JsonPropertyName("notificationId")]
		public string NotificationId { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class DashboardEntryAction
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("link")]
		public string Link { get; set; }

		[JsonPropertyName("icon")]
		public string Icon { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SmtpServer
	{
		[JsonPropertyName("url")]
		public string Url { get; set; }

		/// <summary>
		/// A missing key reads as 0.
		/// </summary>
		[JsonPropertyName("port")]
		public int Port { get; set; }

		[JsonPropertyName("useSsl")]
		public bool UseSsl { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SmtpUser
	{
		[JsonPropertyName("userName")]
		public string UserName { get; set; }

		[JsonPropertyName("password")]
		public string Password { get; set; }

		[JsonPropertyName("passwordSet")]
		public bool PasswordSet { get; set; }

		[JsonPropertyName("senderAddress")]
		public string SenderAddress { get; set; }

		[JsonPropertyName("senderDisplayName")]
		public string SenderDisplayName { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ScanImportElementResult
	{
		[JsonPropertyName("count")]
		public int Count { get; set; }

		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("detail")]
		public string Detail { get; set; }
	}
}
