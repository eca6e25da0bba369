using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using MelnoTec.SME.GUI.Progress;
using EntryLock = MelnoTec.DMS.App.Connect.EntryLock;
using SecondFactorEventArgs = MelnoTec.DMS.App.Connect.SecondFactorEventArgs;

namespace TorroNix
{
    /// <summary>
    /// The actions a plug-in's MelveVoConnection (MelnoTec.DMS.ClientPlugin.Base) sends by name: the server calls go to the
    /// wrapped connection, the client calls (edit, save, open, print, go to, links, checkouts) to
    /// the desktop client; UI calls run modal to the plug-in's window.
    /// </summary>
    partial class ConnectionDispatch
    {
        /// <summary>The server asks for a second factor: the plug-in answers code and cancel.</summary>
        private void OnSecondFactorRequired(object sender, SecondFactorEventArgs e)
        {
            // The plug-in's answer overwrites cancel and code. Without an answer, the event keeps
            // its values.
            var answer = RaiseCallback<SerializedSecondFactorEventArgs>("EventSecondFactorRequired", new SerializedSecondFactorEventArgs { IsInitial = e.IsInitial, Cancel = e.Cancel, Code = e.Code });
            if (answer != null) { e.Cancel = answer.Cancel; e.Code = answer.Code; }
        }

        /// <summary>
        /// Parameters are taken by position, 0 to 4, one per type argument.
        /// </summary>
        private string InvokeFunction<T1, T2, T3, T4, T5>(string[] parameters, Func<T1, T2, T3, T4, T5, object> f)
        {
            // strings pass through Serialize unchanged, so results serialized by the caller stay as they are
            return ConnectAPI.Serialize(f(GetParameter<T1>(parameters, 0), GetParameter<T2>(parameters, 1), GetParameter<T3>(parameters, 2), GetParameter<T4>(parameters, 3), GetParameter<T5>(parameters, 4)));
        }

        /// <summary>
        /// An unknown id throws NotExists with code -104 instead of returning null.
        /// </summary>
        private BaseItem Item(string id) => systemConnection.GetItem(id) ?? throw new ConnectionException(ExceptionErrorType.NotExists, -104L, tr._("Das Element wurde nicht gefunden"));

        private string AddLock(EntryLock entryLock)
        {
            // A lock that was not obtained reaches the plug-in as null.
            if (entryLock == null) return null;
            // The plug-in gets a random id, never the lock object. The id maps back to the lock
            // under acquiredLocks' lock.
            var id = Guid.NewGuid().ToString();
            lock (acquiredLocks) acquiredLocks[id] = entryLock;
            return id;
        }

        private void ReleaseLock(string id)
        {
            EntryLock entryLock;
            // The entry is removed under the lock and disposed outside it. An unknown id is
            // ignored, so a second release of the same id does nothing.
            lock (acquiredLocks) { if (!acquiredLocks.TryGetValue(id, out entryLock)) return; acquiredLocks.Remove(id); }
            entryLock.Dispose();
        }

        /// <summary>
        /// The temp file is deleted when the returned stream is closed, and FileShare.None keeps
        /// other openers out meanwhile.
        /// </summary>
        private static Stream TempStream(string file) => new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.DeleteOnClose);

        // The connections close the stream they download into: the file is written, then opened for reading.
        private Stream Download(Action<Stream> download)
        {
            var file = Path.GetTempFileName();
            using (var s = File.OpenWrite(file))
                download(s);
            return TempStream(file);
        }

        private string SplitLink(string link)
        {
            // Only the resolved link's query is used. The id and version come from itemId and
            // version.
            var args = HttpUtility.ParseQueryString(LinkHelper.Instance.ResolveLink(null, link, null, false, false)?.Query ?? string.Empty);
            var id = args["itemId"];
            // Example: itemId=42 and version=3 give "42?3". An id already holding "?", or an empty
            // version, returns the id alone.
            return id != null && !id.Contains("?") && !string.IsNullOrEmpty(args["version"]) ? id + "?" + args["version"] : id;
        }

        private string DispatchAction(ConnectionActionRequest request, out Stream data)
        {
            // Stays Stream.Null unless a download case sets it.
            data = Stream.Null;
            // A request without parameters counts as an empty array.
            var p = request.SerializedParameters ?? new string[0];
            var pw = request.ParentWindow;
            var c = connection;
            switch (request.Action)
            {
                // connection values
                case "GetConfiguration": return InvokeFunction(p, () => c.Configuration);
                case "GetStatus": return InvokeFunction(p, () => c.Status);
                case "GetURI": return InvokeFunction(p, () => c.URI);
                case "GetUserName": return InvokeFunction(p, () => c.UserName);
                case "GetConnectionName": return InvokeFunction(p, () => c.ConnectionName);
                case "GetConnectionId": return InvokeFunction(p, () => c.ConnectionId);
                case "GetUserDisplayName": return InvokeFunction(p, () => c.UserDisplayName);
                case "ServerUserId": return InvokeFunction(p, () => systemConnection.ServerUserId);
                // Each alias is parsed with new Uri, which throws on a relative or malformed
                // string.
                case "URIAliases": return InvokeFunction(p, () => systemConnection.UriAliases.Select(a => new Uri(a)).ToArray());
                // no password is handed to a plug-in
                case "ConnectionInfo": return InvokeFunction(p, () => new ConnectionInfo { ConnectionUri = systemConnection.Uri, UserName = c.UserName });
                // Missing login parameters become an empty array.
                case "Login": return InvokeAction<string, string, string, LoginParameter[]>(p, (u, pwd, f, lp) => c.Login(u, pwd, f, lp ?? new LoginParameter[0]));
                case "ChangePassword": return InvokeAction<string, string, string, string, LoginParameter[]>(p, (u, o, n, f, lp) => c.ChangePassword(u, o, n, f, lp ?? new LoginParameter[0]));
                // Disconnect only marks the shared connection; it is not closed here. The result
                // is always null.
                case "Disconnect": lock (sharedConnections) { if (sharedConnections.TryGetValue(systemConnection.Id, out var sc)) sc.SetShouldDisconnect(true); } return null;
                // locks
                case "AcquireLock": return InvokeFunction<string, bool, bool>(p, (id, noEx, custom) => AddLock(c.AcquireLock(id, noEx, custom)));
                case "AcquireLocks": return InvokeFunction<string[], bool>(p, (ids, noEx) => AddLock(c.AcquireLock(ids, noEx)));
                case "ReleaseLock": return InvokeAction<string>(p, ReleaseLock);
                // files and folders
                case "ArchiveFile": return InvokeAction<string, DateTime>(p, c.ArchiveFile);
                // The request's data stream is captured before the call and handed to the
                // connection as is.
                case "CreateFile": { var s = request.Data; return InvokeFunction<string, string>(p, (parent, name) => c.CreateFile(parent, name, s)); }
                case "UpdateFile": { var s = request.Data; return InvokeAction<string>(p, id => c.UpdateFile(id, s)); }
                // The downloaded stream goes out through data. Its temp file is removed when the
                // caller closes it.
                case "DownloadToStreamVersion": { Stream s = null; var r = InvokeAction<VersionInfo>(p, vi => s = Download(o => c.DownloadToStream(vi, o))); data = s; return r; }
                case "DownloadToStreamFile": { Stream s = null; var r = InvokeAction<FileDataInfo>(p, fi => s = Download(o => c.DownloadToStream(fi, o))); data = s; return r; }
                case "CreateFolder": return InvokeFunction<string, FolderInfo>(p, c.CreateFolder);
                case "CreateVersion": return InvokeAction<VersionInfo>(p, c.CreateVersion);
                case "GetChildEntries": return InvokeFunction<string, FileSystemEntryType>(p, c.GetChildEntries);
                // These pass the raw parameter array as is, without deserializing it.
                case "GetEntries": return InvokeFunction(p, () => c.GetEntries(p));
                case "GetFieldData": return InvokeFunction(p, () => c.GetFieldData(p));
                case "GetFiles": return InvokeFunction(p, () => c.GetFiles(p));
                case "GetFolders": return InvokeFunction(p, () => c.GetFolders(p));
                case "GetVersions": return InvokeFunction(p, () => c.GetVersions(p));
                case "OcrFile": return InvokeAction<string>(p, c.OcrFile);
                case "ModifyFile": return InvokeAction<FileDataInfo>(p, c.ModifyFile);
                case "ModifyFolder": return InvokeAction<FolderInfo>(p, c.ModifyFolder);
                case "MoveEntry": return InvokeAction<string, string, string>(p, c.MoveEntry);
                case "RemoveFile": return InvokeAction<string, bool>(p, c.RemoveFile);
                case "DestroyFile": return InvokeAction<string, bool, string>(p, c.DestroyFile);
                case "RemoveFolder": return InvokeAction<string>(p, c.RemoveFolder);
                case "RenameEntry": return InvokeAction<string, string>(p, c.RenameEntry);
                case "CopyEntries": return InvokeFunction<string, string, string>(p, (id, dir, name) => c.CopyEntry(id, dir, name));
                case "RevertToVersion": return InvokeAction<string, string>(p, c.RevertToVersion);
                case "CreateLink": return InvokeFunction<string, string, string>(p, c.CreateLink);
                case "RemoveLink": return InvokeAction<string>(p, c.RemoveLink);
                // fields, rights, search
                case "CreateField": return InvokeFunction<string, MetaField>(p, c.CreateField);
                case "CreateFieldGroup": return InvokeFunction<string, string>(p, c.CreateFieldGroup);
                case "RemoveField": return InvokeAction<string>(p, c.RemoveField);
                case "RemoveFieldGroup": return InvokeAction<string>(p, c.RemoveFieldGroup);
                case "UpdateFieldData": return InvokeAction<MetaField>(p, c.UpdateFieldData);
                case "GetCredentials": return InvokeFunction<string>(p, c.GetCredentials);
                case "GetCredObjects": return InvokeFunction<string, CredObjectType[]>(p, c.GetCredObjects);
                case "GetConnectionCredentials": return InvokeFunction(p, () => c.GetConnectionCredentials());
                case "GetCredRules": return InvokeFunction<string>(p, c.GetCredRules);
                case "SaveCredRules": return InvokeAction<string, CredRule[], bool>(p, c.SaveCredRules);
                case "GetConnectionRules": return InvokeFunction(p, () => c.GetConnectionRules());
                // Each parameter is one serialized CredRule. The result is null, serialized.
                case "SaveConnectionRules": return InvokeFunction(p, () => { c.SaveConnectionRules(p.Select(ConnectAPI.Deserialize<CredRule>).ToArray()); return null; });
                case "PerformSearch": return InvokeFunction<string, Dictionary<string, string>>(p, (q, o) => c.PerformSearch(q, o)?.ToArray());
                // user management
                case "CreateGroup": return InvokeFunction<UserManagementGroup>(p, c.CreateGroup);
                case "CreateUser": return InvokeFunction<UserManagementUser>(p, c.CreateUser);
                case "DeleteGroup": return InvokeAction<string>(p, c.DeleteGroup);
                case "DeleteUser": return InvokeAction<string>(p, c.DeleteUser);
                case "ModifyGroup": return InvokeAction<UserManagementGroup>(p, c.ModifyGroup);
                case "ModifyUser": return InvokeAction<UserManagementUser>(p, c.ModifyUser);
                case "UnlockUser": return InvokeAction<UserManagementUser>(p, c.UnlockUser);
                case "GetAllGroups": return InvokeFunction(p, () => c.GetAllGroups());
                case "GetAllUser": return InvokeFunction(p, () => c.GetAllUser());
                case "GetAllPasswordPolicies": return InvokeFunction(p, () => c.GetAllPasswordPolicies());
                // the desktop client
                case "EditFile": return InvokeAction<string>(p, id => RunInModalWindow(pw, w => { CheckoutManager.EditItem(w, Item(id), false); return true; }));
                case "SaveFile": return InvokeFunction<string, string, bool>(p, (id, init, ask) => RunInModalWindow(pw, w => FileSystemActions.SaveAsWindow(w, Item(id), init, ask)));
                case "SaveFiles": return InvokeFunction<List<string>, string>(p, (ids, init) => RunInModalWindow(pw, w => FileSystemActions.SaveAsWindowMutli(w, ids.Select(a => new FileSystemActions.FileDownloadInfo(a, systemConnection)).ToArray(), init)));
                // Opens by generating a DMS link and following it like a clicked link.
                case "OpenFile": return InvokeAction<string, string>(p, (id, v) => bridge.GotoLink(LinkHelper.Instance.GenerateDMSLink(systemConnection, id, v, LinkFlags.None, false, false), LinkOpenType.Goto));
                case "OpenFileBinary": return InvokeAction<byte[], string>(p, (bytes, name) => RunInModalWindow(pw, w => ProgressWrapper.RunJob(w, name, o => BgJobs.OpenFilesBinary(o, bytes, name, false))));
                // Runs the same print job as ActionPrintFileDirect, but returns no result.
                case "ActionPrintFile": return InvokeAction<string>(p, id => RunInModalWindow(pw, w => ProgressWrapper.RunJob(w, Item(id).Name, o => BgJobs.PrintFiles(o, new List<BaseItem> { Item(id) }))));
                case "ActionPrintFileDirect": return InvokeFunction<string>(p, id => RunInModalWindow(pw, w => ProgressWrapper.RunJob(w, Item(id).Name, o => BgJobs.PrintFiles(o, new List<BaseItem> { Item(id) }))));
                case "Goto": return InvokeAction<string[], string[]>(p, (structure, content) =>
                {
                    var main = Singleton<WindowManager>.Instance.GetOrStartDMSWindow();
                    // InvokeAsync returns before the navigation runs in the window.
                    main.Window.InvokeAsync(() => main.GotoPath(new GotoPath { Server = systemConnection, StructurePath = structure, ContentPath = content }));
                });
                case "GenerateLink": return InvokeFunction<string, string, int, bool, bool>(p, (id, v, f, ro, prefix) => LinkHelper.Instance.GenerateDMSLink(systemConnection, id, v, (LinkFlags)f, ro, prefix));
                // The sixth parameter is read on its own, since InvokeFunction passes only five.
                case "CreatePluginLink": return InvokeFunction<string, string, string, int, bool>(p, (addon, handle, q, f, b64) => LinkHelper.Instance.GeneratePluginLink(systemConnection, addon, handle, (LinkFlags)f, q, b64, GetParameter<bool>(p, 5)));
                case "SplitLink": return InvokeFunction<string>(p, SplitLink);
                case "StopCheckout": return InvokeAction<string>(p, id => CheckoutManager.FindCheckout(systemConnection, id)?.Stop(null));
                case "HasCheckout": return InvokeFunction<string>(p, id => CheckoutManager.FindCheckout(systemConnection, id) != null);
                // An unknown action is reported as an outdated client with code -103.
                default: throw new ConnectionException(ExceptionErrorType.ApplicationIsOutOfDate, -103L, "ANE_INVALID_CLIENT_VERSION");
            }
        }
    }
}
