/*
 * Holds the string names that both ends of the connection link share: exception type names, action
 * names and event names. It also holds the API version number that requests carry. Serialize and
 * Deserialize turn values into a string and back. Null stays null (or default), a string passes
 * through untouched, and any other value becomes UTF-8 XML written by DataContractSerializer. The
 * two only pair up when the reader asks for the same type the writer used, because Serialize picks
 * the runtime type of its argument while Deserialize reads with the type argument T.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace MelnoTec.DMS.ClientPlugin.API
{

	/// <summary>
	/// DMS plugin connect API
	/// </summary>
	public static class ConnectAPI
	{
		/// <summary>
		/// The request contracts use this as the default for their ConnectionAPI header, so each
		/// new request reports version 2 unless a caller overwrites the field.
		/// </summary>
		public const int ConnectAPIVersion = 2;

		#region Exceptions

		/// <summary>
		/// Thrown when an exception occurred in the API
		/// </summary>
		public const string APIException = "APIException";

		/// <summary>
		/// Thrown when a user name or password were not correct.
		/// </summary>
		public const string LoginException = "LoginException";

		/// <summary>
		/// Thrown when the client could not connect to a server or if the server could not be reached.
		/// Any further exceptions relating to a server that could not be contacted will have this type of Exception.
		/// </summary>
		public const string ConnectionException = "ConnectionException";

		#endregion

		#region Callback Actions

		#region Generic

		/// <summary>
		/// These constants hold the exact strings that are exchanged. A few values differ from
		/// their constant names (ActionGetURIAliases is "URIAliases", and ActionPrintFile keeps its
		/// "Action" prefix), so match against the constant, not a name derived from it.
		/// </summary>
		public const string ActionDummy = "Dummy";
		public const string ActionGetConfiguration = "GetConfiguration";
		public const string ActionGetStatus = "GetStatus";
		public const string ActionGetURI = "GetURI";
		public const string ActionGetUserName = "GetUserName";
		public const string ActionGetConnectionName = "GetConnectionName";
		public const string ActionGetUserDisplayName = "GetUserDisplayName";

		#endregion

		#region File/Folder operations

		public const string ActionArchiveFile = "ArchiveFile";
		public const string ActionChangePassword = "ChangePassword";
		public const string ActionCreateFile = "CreateFile";
		public const string ActionCreateFolder = "CreateFolder";
		public const string ActionCreateVersion = "CreateVersion";
		public const string ActionDisconnect = "Disconnect";
		public const string ActionDownloadToStreamFile = "DownloadToStreamFile";
		public const string ActionDownloadToStreamVersion = "DownloadToStreamVersion";
		public const string ActionGetChildEntries = "GetChildEntries";
		public const string ActionGetEntries = "GetEntries";
		public const string ActionGetFieldData = "GetFieldData";
		public const string ActionGetFiles = "GetFiles";
		public const string ActionGetFolders = "GetFolders";
		public const string ActionGetVersions = "GetVersions";
		public const string ActionLogin = "Login";
		public const string ActionSetSession = "SetSession";
		public const string ActionModifyFile = "ModifyFile";
		public const string ActionModifyFolder = "ModifyFolder";
		public const string ActionMoveEntry = "MoveEntry";
		public const string ActionRemoveFile = "RemoveFile";
		public const string ActionDestroyFile = "DestroyFile";
		public const string ActionRemoveFolder = "RemoveFolder";
		public const string ActionRenameEntry = "RenameEntry";
		public const string ActionCopyEntries = "CopyEntries";
		public const string ActionRevertToVersion = "RevertToVersion";
		public const string ActionUpdateFile = "UpdateFile";
		public const string ActionCreateField = "CreateField";
		public const string ActionCreateFieldGroup = "CreateFieldGroup";
		public const string ActionRemoveField = "RemoveField";
		public const string ActionRemoveFieldGroup = "RemoveFieldGroup";

		#endregion

		#region Cred/Config

		public const string ActionGetCredentials = "GetCredentials";
		public const string ActionGetCredObjects = "GetCredObjects";
		public const string ActionCreateLink = "CreateLink";
		public const string ActionRemoveLink = "RemoveLink";
		public const string ActionUpdateFieldData = "UpdateFieldData";
		public const string ActionPerformSearch = "PerformSearch";
		public const string ActionOcrFile = "OcrFile";
		public const string ActionGetConnectionCredentials = "GetConnectionCredentials";
		public const string ActionGetCredRules = "GetCredRules";
		public const string ActionGetConnectionRules = "GetConnectionRules";
		public const string ActionSaveConnectionRules = "SaveConnectionRules";
		public const string ActionSaveCredRules = "SaveCredRules";
		public const string ActionCreateGroup = "CreateGroup";
		public const string ActionCreateUser = "CreateUser";
		public const string ActionDeleteGroup = "DeleteGroup";
		public const string ActionDeleteUser = "DeleteUser";
		public const string ActionGetAllGroups = "GetAllGroups";
		public const string ActionGetAllPasswordPolicies = "GetAllPasswordPolicies";
		public const string ActionGetAllUser = "GetAllUser";
		public const string ActionModifyGroup = "ModifyGroup";
		public const string ActionModifyUser = "ModifyUser";
		public const string ActionUnlockUser = "UnlockUser";

		#endregion

		#region File actions

		public const string ActionAcquireLock = "AcquireLock";
		public const string ActionAcquireLocks = "AcquireLocks";
		public const string ActionReleaseLock = "ReleaseLock";
		public const string ActionEditFile = "EditFile";
		public const string ActionSaveFile = "SaveFile";
		public const string ActionSaveFiles = "SaveFiles";
		public const string ActionOpenFile = "OpenFile";
		public const string ActionOpenFileBinary = "OpenFileBinary";
		public const string ActionPrintFile = "ActionPrintFile";
		public const string ActionPrintFileDirect = "ActionPrintFileDirect";

		#endregion

		#region Link actions

		public const string ActionGoto = "Goto";
		public const string ActionGetURIAliases = "URIAliases";
		public const string ActionCreatePluginLink = "CreatePluginLink";
		public const string ActionServerUserId = "ServerUserId";
		public const string ActionStopCheckout = "StopCheckout";
		public const string ActionHasCheckout = "HasCheckout";
		public const string ActionGenerateLink = "GenerateLink";
		public const string ActionSplitLink = "SplitLink";

		#endregion

		#region Connection

		public const string ActionConnectionInfo = "ConnectionInfo";

		#endregion
		#endregion Callback Actions

		#region DMS Events
		/// <summary>
		/// Unlike most action names, each event value equals its constant name, prefix included.
		/// </summary>
		public const string EventItemRemoved = "EventItemRemoved";
		public const string EventItemLockChanged = "EventItemLockChanged";
		public const string EventItemCredentialsChanged = "EventItemCredentialsChanged";
		public const string EventItemChanged = "EventItemChanged";
		public const string EventItemAdded = "EventItemAdded";
		public const string EventConnectionStatusChanged = "EventConnectionStatusChanged";
		public const string EventSessionLost = "EventSessionLost";
		public const string EventSecondFactorRequired = "EventSecondFactorRequired";
		public const string EventCustomNotification = "EventCustomNotification";
		#endregion

		/// <summary>
		/// Returns default(T) for null input, so Deserialize&lt;int&gt;(null) gives 0 and a
		/// reference type gives null. A string target gets the input back as is. Anything else is
		/// parsed as UTF-8 XML by a DataContractSerializer built for T, which throws when the text
		/// is not a matching data contract document.
		/// </summary>
		public static T Deserialize<T>(string value)
		{
			if (value == null)
			{
				return default(T);
			}

			if (typeof(T) == typeof(string))
			{
				// The cast goes through object because C# cannot convert string straight to an
				// unconstrained T. This branch keeps plain strings from ever being parsed as XML,
				// mirroring Serialize.
				return (T)(object)value;
			}

			using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(value)))
			{
				// A new serializer is created on each call, and the root element of the XML has to
				// match the contract name and namespace of T.
				return (T)new DataContractSerializer(typeof(T)).ReadObject(ms);
			}
		}

		/// <summary>
		/// Mirrors Deserialize: null gives null and a string is returned unchanged. Other objects
		/// are written with a serializer for o.GetType(), so a derived instance is written under
		/// its own contract and the reader must request that type.
		/// </summary>
		public static string Serialize(object o)
		{
			if (o != null)
			{
				if (o is string)
				{
					return (string)o;
				}

				using (var ms = new MemoryStream())
				using (var sr = new StreamReader(ms, Encoding.UTF8))
				{
					// WriteObject leaves the stream positioned at its end.
					new DataContractSerializer(o.GetType()).WriteObject(ms, o);
					// Rewinding is required; without it ReadToEnd would start at the end and
					// return an empty string.
					ms.Position = 0;
					// The reader decodes UTF-8, matching what WriteObject emits by default and
					// what Deserialize expects.
					return sr.ReadToEnd();
				}
			}
			return null;
		}
	}
}
