/*
 * Forwards DMS operations over an IConnectionLink: each wrapper serializes its arguments one by
 * one, sends them with an action name and the connection handle, and deserializes the reply.
 * Instances come only from OpenConnection or OpenConnectionById, which may register the instance
 * as callback handler, obtain the handle carried by every later request, and give null when none
 * is issued; Dispose destroys that handle. Remote errors arrive serialized and are rebuilt as
 * LoginException or ConnectionException, and other failures are wrapped in ConnectionException.
 * Incoming callbacks reach the inherited notification handlers through one dispatcher shared by
 * all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using ItemNotificationEventArgs = MelnoTec.DMS.ClientPlugin.API.ItemNotificationEventArgs;

namespace MelnoTec.DMS.ClientPlugin.Base
{
	public class MelveVoConnection : App.Connect.Connection, IConnectionCallbackHandler
	{
		/// <summary>Allowed-action names of the client's menu: a file may be opened from its offline copy (to edit / read only).</summary>
		public const string FILEOPENOFFLINE = "fileOpenOffline";
		public const string FILEOPENOFFLINEREADONLY = "fileOpenOfflineReadOnly";

		/// <summary>
		/// Handle issued by ConnectionCreateHandle; set once in OpenConnectionInt and sent with
		/// every request. It stays null for an instance that was never given one, which Dispose
		/// checks before destroying it.
		/// </summary>
		private string m_handle;
		/// <summary>
		/// Static, so callbacks from every connection instance are handed to this single dispatcher
		/// rather than run on the thread that delivered them.
		/// </summary>
		private static ThreadDispatcher m_dispatcher = new ThreadDispatcher(true, "MelveVoConnection static dispatcher");
		/// <summary>
		/// Link that every request goes through; readonly and set only by the private constructor.
		/// </summary>
		private readonly IConnectionLink m_melveVo;

		/// <summary>
		/// Edits the file with the specified ID.
		/// </summary>
		/// <param name="pwin">A reference to the parent window of the caller</param>
		/// <param name="fileId">The ID of the file in question</param>
		public void EditFile(IParentWindow pwin, string fileId) => Call(pwin, nameof(EditFile), fileId);

		/// <summary>
		/// The action name comes from nameof, so renaming this method changes the action the remote
		/// side is asked for; fileId, initPath and askCheckout travel as three positional
		/// serialized parameters and the reply is deserialized as a string.
		/// </summary>
		public string SaveFile(IParentWindow pwin, string fileId, string initPath, bool askCheckout) => Call<string>(pwin, nameof(SaveFile), fileId, initPath, askCheckout);

		/// <summary>
		/// The array is converted to a List before being serialized, so files must not be null:
		/// ToList throws ArgumentNullException before any request is sent.
		/// </summary>
		public string SaveFiles(IParentWindow pwin, string[] files, string initPath) => Call<string>(pwin, nameof(SaveFiles), files.ToList(), initPath);


		/// <summary>
		/// Show file in document pool
		/// </summary>
		public void OpenFile(IParentWindow pwin, string fileId, string version = null) => Call(pwin, nameof(OpenFile), fileId, version);


		/// <summary>
		/// Open file in associated application
		/// </summary>
		public void OpenFileBinary(IParentWindow pwin, byte[] data, string filename) => Call(pwin, nameof(OpenFileBinary), data, filename);

        /// <summary>
		/// Print the file with the specified ID.
		/// </summary>
		/// <param name="pwin">A reference to the parent window of the caller</param>
		/// <param name="fileId">The ID of the file in question</param>
		public void PrintFile(IParentWindow pwin, string fileId) => Call(pwin, "ActionPrintFile", fileId);

        /// <summary>
		/// Print the file with the specified ID directly.
		/// </summary>
		/// <param name="pwin">A reference to the parent window of the caller</param>
		/// <param name="fileId">The ID of the file in question</param>
		public bool PrintFileDirect(IParentWindow pwin, string fileId) => Call<bool>(pwin, "ActionPrintFileDirect", fileId);

		/// <summary>
		/// Navigate to certain paths
		/// </summary>
		public void Goto(string[] structurePath, string[] contentPath) => Call(nameof(Goto), structurePath, contentPath);

		/// <summary>
		/// Create MelveVo Url
		/// </summary>
		public string CreatePluginLink(string addonId, string handleName, string param, LinkFlags flag, bool toBase64 = false, bool withPrefix = false) => Call<string>(nameof(CreatePluginLink), addonId, handleName, param, (int)flag, toBase64, withPrefix);

		/// <summary>
		/// Gets the user ID on the server side.
		/// </summary>
		public string ServerUserId => Call<string>(nameof(ServerUserId));

		/// <summary>
		/// Gets data about the DMS connection (e.g. the user ID).
		/// </summary>
		public ConnectionInfo ConnectionInfo => Call<ConnectionInfo>(nameof(ConnectionInfo));

		/// <summary>
		/// Gets all URIs that are known to be aliases of the connection URI.
		/// </summary>
		public Uri[] URIAliases => Call<Uri[]>(nameof(URIAliases));

		public void StopCheckout(string id) => Call(nameof(StopCheckout), id);


		public bool HasCheckout(string id) => Call<bool>(nameof(HasCheckout), id);

		/// <summary>
		/// The flags enum travels as its int value, like the flag in CreatePluginLink, so the
		/// remote side must read the same numbering.
		/// </summary>
		public string GenerateLink(string item, string version, LinkFlags flags, bool isReadOnly, bool withPrefix) => Call<string>(nameof(GenerateLink), item, version, (int)flags, isReadOnly, withPrefix);

		/// <summary>
		/// Asks the remote side to resolve the link into one string, then splits that string
		/// locally into item and version.
		/// </summary>
		public void SplitLink(string link, out string item, out string version)
		{
			// Both outputs start as null, so version remains null whenever the returned string has
			// no '?'.
			item = version = null;
			var joined = Call<string>(nameof(SplitLink), link);
			if (joined.Contains("?"))
			{
				// The count of 2 splits only at the first '?': "abc?2" gives item "abc" and
				// version "2", while "a?b?c" gives item "a" and version "b?c".
				var parts = joined.Split(new[] { '?' }, 2);
				item = parts[0];
				if (parts.Length > 1)
					version = parts[1];
			}
			else
			{
				item = joined;
			}
		}

		/// <summary>
		/// Private, so the only way to get an instance is through OpenConnectionInt, which also
		/// supplies the handle.
		/// </summary>
		private MelveVoConnection(IConnectionLink melveVo)
		{
			m_melveVo = melveVo;
		}

		/// <summary>
		/// Base cleanup runs first; afterwards the remote handle is destroyed only if one was
		/// issued, and a failure there is logged and swallowed so Dispose does not throw because of
		/// it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (!string.IsNullOrWhiteSpace(m_handle))
			{
				try { m_melveVo?.ConnectionDestroyHandle(new ConnectionDestroyHandleRequest { ConnectionHandle = m_handle }); }
				catch (Exception ex) { Logging.WriteException(ex); }
			}
		}
		
		public IConnectionLink ConnectionLink => m_melveVo;


		#region MelveVoConnection


		/// <summary>
		/// These overrides ask for actions with a Get prefix rather than the member name, and each
		/// property read is a full remote round trip with no local caching.
		/// </summary>
		public override ConnectionConfiguration Configuration => Call<ConnectionConfiguration>("GetConfiguration");

		public override ConnectionStatus Status => Call<ConnectionStatus>("GetStatus");

		public override Uri URI => Call<Uri>("GetURI");

		public override string UserName => Call<string>("GetUserName");

		public override string ConnectionName => Call<string>("GetConnectionName");

		public override string ConnectionId => Call<string>("GetConnectionId");

		public override string UserDisplayName => Call<string>("GetUserDisplayName");

		/// <summary>
		/// The remote side returns a lock id string; if one comes back, the EntryLock wraps an
		/// action that sends ReleaseLock with that id, and a null reply yields a null lock.
		/// </summary>
		public override EntryLock AcquireLock(string item, bool noExceptions, bool customEntry = false) => Call<string>(nameof(AcquireLock), item, noExceptions, customEntry) is string id ? new EntryLock(new Action(() => Call("ReleaseLock", id))) : null;

		/// <summary>
		/// Several items are locked through the AcquireLocks action, but release goes through the
		/// same ReleaseLock call with the one id returned for the whole set.
		/// </summary>
		public override EntryLock AcquireLock(string[] items, bool noExceptions) => Call<string>("AcquireLocks", items, noExceptions) is string id ? new EntryLock(new Action(() => Call("ReleaseLock", id))) : null;

		public override void ArchiveFile(string id, DateTime expirationDate) => Call(nameof(ArchiveFile), id, expirationDate);

		public override void ChangePassword(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param) => Call(nameof(ChangePassword), username, oldPassword, newPassword, secondFactor, param);

		/// <summary>
		/// The content stream rides in the request's Data while parentId and name are the
		/// serialized parameters; the reply is deserialized as a string.
		/// </summary>
		public override string CreateFile(string parentId, string name, Stream stream) => CallStreamIn<string>(nameof(CreateFile), stream, parentId, name);

		public override string CreateFolder(string parent, FolderInfo info) => Call<string>(nameof(CreateFolder), parent, info);

		public override void CreateVersion(VersionInfo info) => Call(nameof(CreateVersion), info);

		public override void Disconnect() => Call(nameof(Disconnect));

		/// <summary>
		/// The two overloads are told apart on the remote side only by their action names; in both,
		/// the caller's stream is filled from the reply and then closed by CallStreamOut.
		/// </summary>
		public override void DownloadToStream(VersionInfo vi, Stream stream) => CallStreamOut("DownloadToStreamVersion", stream, vi);

		public override void DownloadToStream(FileDataInfo fi, Stream stream) => CallStreamOut("DownloadToStreamFile", stream, fi);

		public override EntriesResult GetChildEntries(string parent, FileSystemEntryType types) => Call<EntriesResult>(nameof(GetChildEntries), parent, types);

		public override void OcrFile(string fileId) => Call(nameof(OcrFile), fileId);

		public override FileSystemEntry[] GetEntries(string[] ids) => Call<FileSystemEntry[]>(nameof(GetEntries), ids);

		public override MetaField[] GetFieldData(string[] ids) => Call<MetaField[]>(nameof(GetFieldData), ids);

		public override FileDataInfo[] GetFiles(string[] ids) => Call<FileDataInfo[]>(nameof(GetFiles), ids);

		public override FolderInfo[] GetFolders(string[] ids) => Call<FolderInfo[]>(nameof(GetFolders), ids);

		public override VersionInfo[] GetVersions(string[] ids) => Call<VersionInfo[]>(nameof(GetVersions), ids);

		public override void Login(string username, string password, string secondFactor, params LoginParameter[] param) => Call(nameof(Login), username, password, secondFactor, param);

		public override void ModifyFile(FileDataInfo info) => Call(nameof(ModifyFile), info);

		public override string CreateField(string parent, MetaField field) => Call<string>(nameof(CreateField), parent, field);

		public override string CreateFieldGroup(string parent, string name) => Call<string>(nameof(CreateFieldGroup), parent, name);

		public override void RemoveField(string id) => Call(nameof(RemoveField), id);

		public override void RemoveFieldGroup(string id) => Call(nameof(RemoveFieldGroup), id);

		public override void ModifyFolder(FolderInfo info) => Call(nameof(ModifyFolder), info);

		public override void MoveEntry(string id, string newName, string newParent) => Call(nameof(MoveEntry), id, newName, newParent);

		public override void RemoveFile(string id, bool ignoreDeps) => Call(nameof(RemoveFile), id, ignoreDeps);

		public override void DestroyFile(string id, bool ignoreDeps, string comment = null) => Call(nameof(DestroyFile), id, ignoreDeps, comment);

		public override void RemoveFolder(string id) => Call(nameof(RemoveFolder), id);

		public override void RenameEntry(string id, string newName) => Call(nameof(RenameEntry), id, newName);

		/// <summary>
		/// A single entry is copied through the plural CopyEntries action, and its string reply is
		/// returned.
		/// </summary>
		public override string CopyEntry(string id, string destinationDir, string destinationName) => Call<string>("CopyEntries", id, destinationDir, destinationName);

		public override void RevertToVersion(string id, string version) => Call(nameof(RevertToVersion), id, version);

		public override void UpdateFile(string fileId, Stream stream) => CallStreamIn(nameof(UpdateFile), stream, fileId);

		public override Credential[] GetCredentials(string parent) => Call<Credential[]>(nameof(GetCredentials), parent);

		public override CredObject[] GetCredObjects(string parent, CredObjectType[] types) => Call<CredObject[]>(nameof(GetCredObjects), parent, types);

		public override string CreateLink(string parentId, string source, string name) => Call<string>(nameof(CreateLink), parentId, source, name);

		public override void RemoveLink(string id) => Call(nameof(RemoveLink), id);

		public override void UpdateFieldData(MetaField data) => Call(nameof(UpdateFieldData), data);

		public override IEnumerable<SearchFileResult> PerformSearch(string query, Dictionary<string, string> options) => Call<IEnumerable<SearchFileResult>>(nameof(PerformSearch), query, options);


		#endregion

		#region Administrator Tools

		public override Credential[] GetConnectionCredentials() => Call<Credential[]>(nameof(GetConnectionCredentials));

		public override GetCredRulesResult GetCredRules(string parent) => Call<GetCredRulesResult>(nameof(GetCredRules), parent);

		public override CredRule[] GetConnectionRules() => Call<CredRule[]>(nameof(GetConnectionRules));

		public override void SaveConnectionRules(CredRule[] rules) => Call(nameof(SaveConnectionRules), rules);

		public override void SaveCredRules(string parent, CredRule[] rules, bool stopInheritance) => Call(nameof(SaveCredRules), parent, rules, stopInheritance);

		#endregion

		#region UserManagement

		public override string CreateGroup(UserManagementGroup group) => Call<string>(nameof(CreateGroup), group);

		public override string CreateUser(UserManagementUser user) => Call<string>(nameof(CreateUser), user);

		public override void DeleteGroup(string groupID) => Call(nameof(DeleteGroup), groupID);

		public override void DeleteUser(string userID) => Call(nameof(DeleteUser), userID);

		public override UserManagementGroup[] GetAllGroups() => Call<UserManagementGroup[]>(nameof(GetAllGroups));

		public override UserManagementPasswordPolicy[] GetAllPasswordPolicies() => Call<UserManagementPasswordPolicy[]>(nameof(GetAllPasswordPolicies));

		public override UserManagementUser[] GetAllUser() => Call<UserManagementUser[]>(nameof(GetAllUser));

		public override void ModifyGroup(UserManagementGroup group) => Call(nameof(ModifyGroup), group);

		public override void ModifyUser(UserManagementUser user) => Call(nameof(ModifyUser), user);

		public override void UnlockUser(UserManagementUser user) => Call(nameof(UnlockUser), user);
		
		// All the following methods are currently not supported by DMS.Core
		public override void DropApplicationImpersonalisationTokens(string applicationName) => throw new InvalidOperationException();
		public override void Impersonate(string token, string applicationName) => throw new InvalidOperationException();
		public override string RequestImpersonalisationToken(string renlarelSMEExe, string applicationName, string description, TimeSpan lifeTime, IntPtr parentWindow) => throw new InvalidOperationException();

		#endregion

		/// <summary>
		/// Identifies the connection by the URI's AbsoluteUri string, so uri must not be null.
		/// </summary>
		public static MelveVoConnection OpenConnection(IConnectionLink link, Uri uri, bool noCallback = false)
		{
			var req = new ConnectionCreateHandleRequest()
			{
				ConnectionURI = uri.AbsoluteUri
			};
			return OpenConnectionInt(link, req, noCallback);
		}

		/// <summary>
		/// Uses only the text before the first '/', so "abc/def" requests connection id "abc", and
		/// an addonId without '/' is used whole.
		/// </summary>
		public static MelveVoConnection OpenConnectionById(IConnectionLink link, string addonId, bool noCallback = false)
		{
			var id = addonId.Split('/')?.FirstOrDefault();
			var req = new ConnectionCreateHandleRequest()
			{
				ConnectionId = id
			};
			return OpenConnectionInt(link, req, noCallback);
		}

		/// <summary>
		/// Shared by both openers: the instance is built first so it can be registered as callback
		/// handler in the same request that creates the handle.
		/// </summary>
		private static MelveVoConnection OpenConnectionInt(IConnectionLink link, ConnectionCreateHandleRequest req, bool noCallback)
		{
			var conn = new MelveVoConnection(link);

			// With noCallback set no handler is passed, so this instance receives no events
			// through this request.
			if (!noCallback)
				req.CallbackHandler = conn;

			var ret = link.ConnectionCreateHandle(req);
			// Throws the rebuilt remote exception if the reply carries one, before the handle is
			// inspected.
			HandleException(ret.Exception);

			// No handle means no usable connection: the caller gets null rather than an instance
			// and must check for it.
			if (ret.ConnectionHandle == null)
				return null;

			conn.m_handle = ret.ConnectionHandle;
			return conn;
		}


		/// <summary>
		/// Central round trip used by every wrapper. Errors reported in the reply are rethrown by
		/// HandleException; the filter lets ConnectionException and LoginException, including those
		/// just rebuilt, pass unchanged, while any other failure, such as one from the link itself,
		/// is logged and wrapped as a ConnectionException with codes 0 and 0 and the original
		/// message.
		/// </summary>
		private ConnectionActionResult Call(ConnectionActionRequest request)
		{
			try
			{
				var ret = m_melveVo.ConnectionAction(request);
				HandleException(ret.Exception);
				return ret;
			}
			catch (Exception ex) when (!(ex is ConnectionException || ex is LoginException))
			{
				Logging.WriteException(ex);
				throw new ConnectionException(0, 0, ex.Message, ex);
			}
		}

		/// <summary>
		/// For actions with no result: the reply is checked for an error and otherwise ignored.
		/// </summary>
		private void Call(string action, params object[] param)
		{
			Call(new ConnectionActionRequest { ConnectionHandle = m_handle, Action = action, SerializedParameters = Serialize(param) });
		}

		/// <summary>
		/// Same as the overload above, but also passes the caller's parent window with the request.
		/// </summary>
		private void Call(IParentWindow pwin, string action, params object[] param)
		{
			Call(new ConnectionActionRequest { ConnectionHandle = m_handle, Action = action, ParentWindow = pwin, SerializedParameters = Serialize(param) });
		}

		/// <summary>
		/// Errors from the request itself are thrown by the inner Call before this try, so only
		/// deserialization failures are caught here, then logged and wrapped the same way as in the
		/// central Call.
		/// </summary>
		private TRet Call<TRet>(string action, params object[] param)
		{
			var ret = Call(new ConnectionActionRequest { ConnectionHandle = m_handle, Action = action, SerializedParameters = Serialize(param) });
			try
			{
				return ConnectAPI.Deserialize<TRet>(ret.SerializedReturn);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				throw new ConnectionException(0, 0, ex.Message, ex);
			}
		}

		/// <summary>
		/// Parent-window variant of the typed call, with the same error handling.
		/// </summary>
		private TRet Call<TRet>(IParentWindow pwin, string action, params object[] param)
		{
			var ret = Call(new ConnectionActionRequest { ConnectionHandle = m_handle, Action = action, ParentWindow = pwin, SerializedParameters = Serialize(param) });
			try
			{
				return ConnectAPI.Deserialize<TRet>(ret.SerializedReturn);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				throw new ConnectionException(0, 0, ex.Message, ex);
			}
		}

		/// <summary>
		/// Sends inStream as the request's Data alongside the serialized parameters; this method
		/// does not close inStream itself, and the reply is deserialized as in Call&lt;TRet&gt;.
		/// </summary>
		private TRet CallStreamIn<TRet>(string action, Stream inStream, params object[] param)
		{
			var ret = Call(new ConnectionActionRequest
			{
				ConnectionHandle = m_handle,
				Action = action,
				SerializedParameters = Serialize(param),
				Data = inStream
			});

			try
			{
				return ConnectAPI.Deserialize<TRet>(ret.SerializedReturn);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				throw new ConnectionException(0, 0, ex.Message, ex);
			}
		}

		/// <summary>
		/// Untyped upload variant whose reply is only checked for errors, as used by UpdateFile.
		/// </summary>
		private void CallStreamIn(string action, Stream inStream, params object[] param)
		{
			Call(new ConnectionActionRequest
			{
				ConnectionHandle = m_handle,
				Action = action,
				SerializedParameters = Serialize(param),
				Data = inStream
			});
		}

		/// <summary>
		/// Download variant that also returns a typed result: the reply's Data stream is copied
		/// into outStream before the serialized return is deserialized.
		/// </summary>
		private TRet CallStreamOut<TRet>(string action, Stream outStream, params object[] param)
		{
			var ret = Call(new ConnectionActionRequest
			{
				ConnectionHandle = m_handle,
				Action = action,
				SerializedParameters = Serialize(param)
			});

			try
			{
				// If copying fails, deserialization is skipped and the copy failure is wrapped as
				// a ConnectionException.
				ret.Data.CopyTo(outStream);
				return ConnectAPI.Deserialize<TRet>(ret.SerializedReturn);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				throw new ConnectionException(0, 0, ex.Message, ex);
			}
			finally
			{
				// Once a reply has arrived, both streams are closed whether or not the copy
				// succeeded, and close errors are ignored so they cannot replace the exception
				// being thrown. If the request itself fails, the try is never entered and
				// outStream stays open.
				try { ret.Data.Close(); } catch { }
				try { outStream.Close(); } catch { }
			}
		}

		private void CallStreamOut(string action, Stream outStream, params object[] param)
		{
			var ret = Call(new ConnectionActionRequest
			{
				ConnectionHandle = m_handle,
				Action = action,
				SerializedParameters = Serialize(param)
			});

			try
			{
				ret.Data.CopyTo(outStream);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				throw new ConnectionException(0, 0, ex.Message, ex);
			}
			finally
			{
				try { ret.Data.Close(); } catch { }
				try { outStream.Close(); } catch { }
			}
		}

		/// <summary>
		/// Turns a serialized remote error into a local exception and always throws it; a null
		/// argument means success and returns normally.
		/// </summary>
		private static void HandleException(SerializedException ex)
		{
			if (ex is null)
				return;

			Exception exception = null;
			try
			{
				switch (ex.Type)
				{
					case nameof(LoginException):
						// LoginException expects four parameters: error type, a long code, a
						// message string, and a fourth value passed on still serialized. A missing
						// entry or unreadable value lands in the catch below.
						exception = new LoginException(ConnectAPI.Deserialize<LoginErrorType>(ex.SerializedParameters[0]), ConnectAPI.Deserialize<long>(ex.SerializedParameters[1]), ConnectAPI.Deserialize<string>(ex.SerializedParameters[2]), ex.SerializedParameters[3], null);
						break;
					case nameof(ConnectionException):
						// ConnectionException expects three parameters: error type, a long code,
						// and a third passed on as is without deserialization.
						exception = new ConnectionException(ConnectAPI.Deserialize<ExceptionErrorType>(ex.SerializedParameters[0]), ConnectAPI.Deserialize<long>(ex.SerializedParameters[1]), ex.SerializedParameters[2], null);
						break;
					default:
						// Unrecognized type names are kept in the message, e.g. "Unknown
						// Exception: IOException", with codes 0 and 0.
						exception = new ConnectionException(0, 0, "Unknown Exception: " + ex.Type, null);
						break;
				}
			}
			catch (Exception ecx)
			{
				Logging.WriteException(ecx);
				// If rebuilding fails, the rebuild error itself is logged and thrown as a
				// ConnectionException in place of the remote error.
				exception = new ConnectionException(0, 0, ecx.Message, ecx);
			}
			throw exception;
		}

		/// <summary>
		/// Each argument is serialized separately and in order, so the remote side matches them by
		/// position; a null argument is handed to ConnectAPI.Serialize like any other.
		/// </summary>
		private static string[] Serialize(object[] values) => values.Select(o => ConnectAPI.Serialize(o)).ToArray();

		/// <summary>
		/// Entry point for events pushed by the link. Notification events are queued with
		/// BeginInvoke and the method returns an empty result at once; unknown types are ignored
		/// and also get an empty result.
		/// </summary>
		public CallbackResult Callback(CallbackRequest request)
		{
			var rv = new CallbackResult();
			switch (request.Type)
			{
				case "EventItemCredentialsChanged":
				case "EventItemAdded":
				case "EventItemChanged":
				case "EventItemRemoved":
				case "EventItemLockChanged":
					m_dispatcher.BeginInvoke(new Action(() =>
					{
						// Deserialization runs on the dispatcher, so a malformed payload fails
						// there rather than in the caller of Callback.
						var args = ConnectAPI.Deserialize<ItemNotificationEventArgs>(request.SerializedContent);
						OnItemNotifications(request.Type, args);
					}));
					break;
				case "EventConnectionStatusChanged":
					m_dispatcher.BeginInvoke(new Action(() =>
					{
						OnConnectionStatusChanged();
					}));
					break;
				case "EventSessionLost":
					m_dispatcher.BeginInvoke(new Action(() =>
					{
						var args = ConnectAPI.Deserialize<SerializedSessionLostEventArgs>(request.SerializedContent);
						OnSessionLost(new SessionLostEventArgs(args.ByDisconnect, args.Message));
					}));
					break;
				case "EventSecondFactorRequired":
					// This case uses the blocking Invoke because the handler's answer must be
					// written into rv before rv is returned.
					m_dispatcher.Invoke(new Action(() =>
					{
						var args = ConnectAPI.Deserialize<SerializedSecondFactorEventArgs>(request.SerializedContent);
						var sec = new SecondFactorEventArgs(args.IsInitial)
						{
							Cancel = args.Cancel,
							Code = args.Code
						};

						OnSecondFactorRequired(sec);
						// Cancel and Code are copied back from the handler's arguments, and the
						// whole object is reserialized as the callback result.
						args.Cancel = sec.Cancel;
						args.Code = sec.Code;
						rv.SerializedResult = ConnectAPI.Serialize(args);
					}));
					break;
				case "EventCustomNotification":
					m_dispatcher.BeginInvoke(new Action(() =>
					{
						var args = ConnectAPI.Deserialize<SerializedCustomNotificationEventArgs>(request.SerializedContent);
						var e = new CustomNotificationEventArgs(args.Source, args.Name, args.Data);
						OnCustomNotification(e);
					}));
					break;
			}
			return rv;
		}

		/// <summary>
		/// Maps the event type string to the matching inherited handler, passing the parent id and
		/// affected entries; any other type does nothing.
		/// </summary>
		private void OnItemNotifications(string type, ItemNotificationEventArgs args)
		{
			switch (type)
			{
				case "EventItemAdded":
					OnItemAdded(args.ParentId, args.Entries);
					break;
				case "EventItemChanged":
					OnItemChanged(args.ParentId, args.Entries);
					break;
				case "EventItemCredentialsChanged":
					OnItemCredentialsChanged(args.ParentId, args.Entries);
					break;
				case "EventItemLockChanged":
					OnItemLockChanged(args.ParentId, args.Entries);
					break;
				case "EventItemRemoved":
					OnItemRemoved(args.ParentId, args.Entries);
					break;
			}
		}
	}
}
