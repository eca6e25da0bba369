/*
 * Adapts a DMSConnection to the abstract Connection API that callers of this assembly use. Each
 * overridden member forwards to the wrapped connection, converting arguments with FromAppAPI and
 * results with ToAppAPI. Most members replace exceptions accepted by
 * ExcpetionHandling.NeedsExceptionTransform with the exception TransformException builds. The
 * constructor subscribes to five events of the wrapped connection and re-raises them through
 * base-class methods, and Dispose(true) removes those handlers again. Impersonation token requests
 * first validate an executable inside a separate AppDomain, then start it, poll for its IPC
 * session, and send that session a token request.
 */
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using ConsoleProgressStatus = MelnoTec.Common.ConsoleProgressStatus;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// Main class to encapsulate DMS connections (local as well as remote).
    /// </summary>
    internal sealed class DirectConnection : Connection
    {
        /// <summary>
        /// The connection every member forwards to. It is set once in the constructor and cleared
        /// to null by Dispose(true), so internal readers of DMSConnection see null after disposal.
        /// </summary>
        private DMSConnection m_connection;
        /// <summary>
        /// When true, Dispose only detaches this wrapper's handlers and leaves the wrapped
        /// connection undisposed, so the instance passed to the constructor stays usable by its
        /// owner.
        /// </summary>
        private bool m_proxyMode;
        /// <summary>
        /// Static, so it is shared by every instance. startDMSUI creates it lazily. If construction
        /// throws, it stays null, started processes are not added to it, and creation is tried
        /// again on the next call.
        /// </summary>
        private static Job Job;
        /// <summary>
        /// Each handler subscribed here has a matching unsubscription in Dispose. A delegate
        /// created with new compares equal to this one when its target and method match, so
        /// removing a freshly built delegate detaches the one added here.
        /// </summary>
        internal DirectConnection(DMSConnection connection, bool isProxy)
        {
            m_proxyMode = isProxy;
            m_connection = connection;
            m_connection.ConnectionStatusChanged += new EventHandler(OnConnectionStatus);
            m_connection.SessionLost += new EventHandler<MelnoTec.DMS.Connection.SessionLostEventArgs>(OnSessionLost);
            m_connection.ItemNotifications += new EventHandler<DMSItemNotificationEventArgs>(OnItemNotification);
            m_connection.TwoFactorAuthRequired += new EventHandler<TwoFactorEventArgs>(m_connection_OnTwoFactorAuthRequired);
            m_connection.CustomNotification += new EventHandler<MelnoTec.DMS.Connection.CustomNotificationEventArgs>(m_connection_OnCustomNotification);
        }

        /// <summary>
        /// The result is null when the wrapped call returns null, because of the null-conditional
        /// before Select. Otherwise it holds one converted object per wrapped object, in the same
        /// order.
        /// </summary>
        public override CredObject[] GetCredObjects(string parent, CredObjectType[] types)
        {
            try
            {
                // With the NO_VIRTUAL_GROUPS permission, VirtualGroup is dropped from the
                // requested types before the call. For example, a request for VirtualGroup plus
                // one other type becomes a request for only the other type. A request for
                // VirtualGroup alone becomes an empty filter.
                if (m_connection.Configuration.Permissions.Contains(DMSConnection.NO_VIRTUAL_GROUPS))
                {
                    // filter out virtual groups from appAPI
                    return m_connection.GetCredObjects(parent, types.FromAppAPI().Where((@as) => (@as != MelnoTec.DMS.Connection.Types.CredObjectType.VirtualGroup)).ToArray())?.Select(o => o.ToAppAPI()).ToArray();
                }

                return m_connection.GetCredObjects(parent, types.FromAppAPI())?.Select(o => o.ToAppAPI()).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                // Exceptions for which NeedsExceptionTransform returns false do not match this
                // when clause and propagate unchanged. The same filter-and-rethrow pattern wraps
                // most forwarding members below.
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override Credential[] GetConnectionCredentials()
        {
            try
            {
                // The result is projected without a null check, unlike GetCredObjects, so the
                // wrapped call has to return a sequence, possibly empty.
                return m_connection.GetConnectionCredentials().Select(o => o.ToAppAPI()).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override CredRule[] GetConnectionRules()
        {
            try
            {
                return m_connection.GetConnectionRules().Select((@as) => (@as.ToAppAPI())).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override GetCredRulesResult GetCredRules(string parent)
        {
            try
            {
                bool stopInheritance;
                bool? milestone;
                // Only the converted rules and stopInheritance are copied into the result returned
                // to the caller. The rules keep the order given by the wrapped connection.
                var rules = m_connection.GetCredRules(parent, out stopInheritance, out milestone).Select((@as) => (@as.ToAppAPI())).ToArray();
                return (new GetCredRulesResult() { Rules = rules, StopInheritance = stopInheritance });
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void SaveConnectionRules(CredRule[] rules)
        {
            try
            {
                // Rules are converted element by element in their given order before the wrapped
                // connection receives them as one array.
                m_connection.SaveConnectionRules(rules.Select((@as) => (@as.FromAppAPI())).ToArray());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void SaveCredRules(string parent, CredRule[] rules, bool stopInheritance)
        {
            // The caller's rules and stopInheritance are forwarded, and the remaining parameters
            // are fixed to null, an empty string and null. This method has no transforming catch,
            // so exceptions from the wrapped call reach the caller as thrown.
            m_connection.SaveCredRules(parent, rules.Select((@as) => (@as.FromAppAPI())).ToArray(), stopInheritance, null, string.Empty, null);
        }

        /// <summary>
        /// Gives internal code direct access to the wrapped connection, bypassing conversion. It
        /// returns null once Dispose(true) has run.
        /// </summary>
        internal DMSConnection DMSConnection
        {
            get { return m_connection; }
        }

        private void m_connection_OnCustomNotification(object sender, MelnoTec.DMS.Connection.CustomNotificationEventArgs e)
        {
            // Rebuilds the notification with the same Source and Name and a new dictionary copied
            // from the key/value pairs of Data, then raises it through the base class.
            CustomNotificationEventArgs msg = new CustomNotificationEventArgs(e.Source, e.Name, e.Data.ToDictionary((@as) => (@as.Key), (@as) => (@as.Value)));
            OnCustomNotification(msg);
        }

        void m_connection_OnTwoFactorAuthRequired(object sender, TwoFactorEventArgs e)
        {
            // A non-null Cancel means the request already carries an answer, so it is left
            // untouched and no base event is raised.
            if (e.Cancel != null)
                return;

            // Raises the base second-factor event, then copies the Code and Cancel set by
            // subscribers back onto the wrapped event arguments.
            var msg = new SecondFactorEventArgs(e.IsInitial);
            OnSecondFactorRequired(msg);
            e.Code = msg.Code;
            e.Cancel = msg.Cancel;
        }

        private void OnItemNotification(object sender, DMSItemNotificationEventArgs e)
        {
            // Null arguments, a null Notifications list or an empty one return without raising
            // anything.
            if (e == null || e.Notifications?.Any() != true)
                return;

            // Notifications are grouped first by Type and then by ParentId. Each base event
            // therefore receives every item of one type under one parent in a single call. For
            // example, three ItemAdded entries under P and one ItemRemoved under Q give
            // OnItemAdded(P, three dictionaries) and OnItemRemoved(Q, one dictionary).
            var grouped = e.Notifications.GroupBy((@in) => (@in.Type));
            foreach (var group in grouped)
            {
                foreach (var sublist in group.GroupBy((@is) => (@is.ParentId)))
                {
                    // The contents sequence is a deferred Select, so ToDictionary runs on each
                    // notification only when the base handler enumerates it.
                    processNotification(group.Key, sublist.Key, sublist.Select(li => li.ToDictionary()));
                }
            }
        }
        /// <summary>
        /// Maps each of the five handled notification types to its base raiser. Any other type
        /// value matches no case and raises nothing.
        /// </summary>
        private void processNotification(DMSItemNotification.NotificationType type, string parent, IEnumerable<Dictionary<string, string>> contents)
        {
            switch (type)
            {

                case DMSItemNotification.NotificationType.ItemAdded:
                    OnItemAdded(parent, contents);
                    break;
                case DMSItemNotification.NotificationType.ItemContentChanged:
                    OnItemChanged(parent, contents);
                    break;
                case DMSItemNotification.NotificationType.ItemCredentialsChanged:
                    OnItemCredentialsChanged(parent, contents);
                    break;
                case DMSItemNotification.NotificationType.ItemLocked:
                    OnItemLockChanged(parent, contents);
                    break;
                case DMSItemNotification.NotificationType.ItemRemoved:
                    OnItemRemoved(parent, contents);
                    break;
            }
        }

        /// <summary>
        /// The one-argument call resolves to the base-class raiser, not to this two-argument
        /// handler, so there is no recursion. The wrapped arguments are passed to the
        /// Connect.SessionLostEventArgs constructor.
        /// </summary>
        private void OnSessionLost(object sender, MelnoTec.DMS.Connection.SessionLostEventArgs e)
        {
            OnSessionLost(new Connect.SessionLostEventArgs(e));
        }

        /// <summary>
        /// The wrapped event arguments are dropped, and subscribers read the new state through
        /// Status.
        /// </summary>
        private void OnConnectionStatus(object sender, EventArgs e)
        {
            OnConnectionStatusChanged();
        }

        /// <summary>
        /// Dispose(false) does no work here, because everything sits under the disposing branch.
        /// Handlers are not removed during finalization.
        /// </summary>
        ~DirectConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// Repeated calls are harmless: after the first Dispose(true), m_connection is null, so the
        /// unsubscribe and dispose blocks are both skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_connection != null)
                {
                    m_connection.ConnectionStatusChanged -= new EventHandler(OnConnectionStatus);
                    m_connection.SessionLost -= new EventHandler<MelnoTec.DMS.Connection.SessionLostEventArgs>(OnSessionLost);
                    m_connection.ItemNotifications -= new EventHandler<DMSItemNotificationEventArgs>(OnItemNotification);
                    m_connection.TwoFactorAuthRequired -= new EventHandler<TwoFactorEventArgs>(m_connection_OnTwoFactorAuthRequired);
                    m_connection.CustomNotification -= new EventHandler<MelnoTec.DMS.Connection.CustomNotificationEventArgs>(m_connection_OnCustomNotification);
                }

                // In proxy mode the wrapped connection is not disposed. In both modes the field is
                // cleared below.
                if (m_proxyMode == false && m_connection != null)
                {
                    m_connection.Dispose();
                }
                // Clearing happens after unsubscribing and disposing, because both steps need the
                // reference.
                m_connection = null;
            }
        }

        public override ConnectionStatus Status
        {
            // Converted again on every read, so each call reflects the wrapped connection's
            // current status.
            get { return m_connection.Status.ToAppAPI(); }
        }

        public override ConnectionConfiguration Configuration
        {
            get { return m_connection.Configuration.ToAppAPI(); }
        }

        public override string ConnectionName
        {
            get { return m_connection.Name; }
        }

        public override string UserName
        {
            get { return m_connection.UserName; }
        }

        public override string UserDisplayName
        {
            get { return m_connection.UserDisplayName; }
        }

        public override Uri URI
        {
            get { return m_connection is CloudConnection ? new Uri("cloud://" + ((CloudConnection)m_connection).ClientId) : new Uri(m_connection.Uri); }
        }

        public override string ConnectionId
        {
            get { return m_connection.ConnectionId; }
        }

        public override void Disconnect()
        {
            try
            {
                // Uses the single wrapped Disconnect overload with false. Errors are transformed
                // like the other members.
                m_connection.Disconnect(false);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void Login(string username, string password, params LoginParameter[] param)
        {
            try
            {
                // Passes the shared ConsoleProgressStatus instance and a null second factor. Each
                // LoginParameter is converted in order.
                m_connection.Login(ConsoleProgressStatus.Instance, username, password, null, param.Select(p => p.FromAppAPI()).ToArray());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }
        public override void Login(string username, string password, string secondFactor, params LoginParameter[] param)
        {
            try
            {
                // Same as the overload above, except that the caller's secondFactor is passed
                // instead of null.
                m_connection.Login(ConsoleProgressStatus.Instance, username, password, secondFactor, param.Select((@as) => (@as.FromAppAPI())).ToArray());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void ChangePassword(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param)
        {
            try
            {
                // must be already logged in to be able to change the password.
                // Do a blank login if we are not already logged in:
                if (string.IsNullOrEmpty(m_connection.ConnectionId))
                {
                    try
                    {
                        // Any exception from this empty-credential login is discarded, so
                        // ChangePassword below runs whether or not the login succeeded. The
                        // caller's param values are not passed to this login.
                        m_connection.Login(ConsoleProgressStatus.Instance, string.Empty, string.Empty, null);
                        // this will fail, but we are still logged:
                    }
                    catch (Exception)
                    {
                    }
                }

                // Exceptions from this call, or from reading ConnectionId above, go through the
                // outer transforming catch.
                m_connection.ChangePassword(username, oldPassword, newPassword, secondFactor, param.Select(p => p.FromAppAPI()).ToArray());

            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void DownloadToStream(FileDataInfo fi, System.IO.Stream stream)
        {
            try
            {
                // FileDataInfo downloads always request the version string "active". The hex text
                // in fi.Hash is turned into bytes with FromHexString before the call.
                m_connection.DownloadToStream(ConsoleProgressStatus.Instance, fi.Id, "active", stream, Common.UtilityFunctions.FromHexString(fi.Hash), false);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void DownloadToStream(VersionInfo vi, System.IO.Stream stream)
        {
            try
            {
                // Like the FileDataInfo overload, but requests the specific vi.Version and uses
                // vi.Hash.
                m_connection.DownloadToStream(ConsoleProgressStatus.Instance, vi.Id, vi.Version, stream, Common.UtilityFunctions.FromHexString(vi.Hash), false);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override string CreateFile(string parentId, string name, System.IO.Stream stream)
        {
            try
            {
                // Returns the string produced by the wrapped CreateFile unchanged.
                return m_connection.CreateFile(ConsoleProgressStatus.Instance, parentId, name, stream);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void UpdateFile(string fileId, System.IO.Stream stream)
        {
            try
            {
                m_connection.UpdateFile(ConsoleProgressStatus.Instance, fileId, stream);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void OcrFile(string fileId)
        {
            try
            {
                m_connection.OcrFile(fileId);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override EntriesResult GetChildEntries(string parent, FileSystemEntryType types)
        {
            // Both null and empty parent are rejected with ArgumentNullException before any call
            // is made.
            if (string.IsNullOrEmpty(parent))
            {
                throw new ArgumentNullException("parent");
            }

            // The RootFolderId constant is replaced by null before forwarding. All other ids are
            // passed through unchanged.
            if (parent == Internal.CRED_CONSTANTS.RootFolderId)
            {
                parent = null; // use null to get the rootfolder. "v_Root" would be better, but the APPAPI always used null before.
            }
            try
            {
                return m_connection.GetChildEntries(parent, types.FromAppAPI()).ToAppAPI();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override FileSystemEntry[] GetEntries(string[] ids)
        {
            try
            {
                // A null result from the wrapped call passes through as null. Otherwise each entry
                // is converted in order.
                return m_connection.GetEntries(ids)?.Select((@as) => (@as.ToAppAPI())).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void RenameEntry(string id, string newName)
        {
            try
            {
                m_connection.RenameEntry(id, newName);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override string CopyEntry(string id, string destinationDir, string destinationName = null)
        {
            try
            {
                return m_connection.CopyEntry(ConsoleProgressStatus.Instance, id, destinationDir, destinationName);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void MoveEntry(string id, string newName, string newParent)
        {
            try
            {
                m_connection.MoveEntry(id, newName, newParent);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override EntryLock AcquireLock(string item, bool noExceptions, bool customEntry = false)
        {
            try
            {
                // The single item is wrapped in a one-element array. Only this overload forwards
                // customEntry.
                var locks = m_connection.AcquireLock(new[] { item }, noExceptions, customEntry);
                return locks.ToAppAPI();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override EntryLock AcquireLock(string[] items, bool noExceptions)
        {
            try
            {
                // The whole array is locked in one wrapped call. The wrapped result is converted
                // into a single EntryLock.
                var locks = m_connection.AcquireLock(items, noExceptions);
                return locks.ToAppAPI();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override string CreateFolder(string parent, FolderInfo info)
        {
            try
            {
                return m_connection.CreateFolder(parent, info.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override FolderInfo[] GetFolders(string[] ids)
        {
            try
            {
                // A null result passes through as null, as in GetEntries and GetFiles.
                return m_connection.GetFolders(ids)?.Select(o => o.ToAppAPI()).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void ModifyFolder(FolderInfo info)
        {
            try
            {
                m_connection.ModifyFolder(info.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override FileDataInfo[] GetFiles(string[] ids)
        {
            try
            {
                return m_connection.GetFiles(ids)?.Select((@as) => (@as.ToAppAPI())).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void ModifyFile(FileDataInfo info)
        {
            try
            {
                m_connection.ModifyFile(info.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override VersionInfo[] GetVersions(string[] ids)
        {
            try
            {
                // Always passes true as the second argument of the wrapped GetVersions.
                return m_connection.GetVersions(ids, true)?.Select(o => o.ToAppAPI()).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void RemoveFile(string id, bool ignoreDeps)
        {
            try
            {
                m_connection.RemoveFile(id, ignoreDeps);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void DestroyFile(string id, bool ignoreDeps, string comment = null)
        {
            try
            {
                m_connection.DestroyFile(id, ignoreDeps, comment);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void RemoveFolder(string id)
        {
            try
            {
                m_connection.RemoveFolder(id);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void CreateVersion(VersionInfo info)
        {
            try
            {
                // A null FieldData is replaced with an empty array on the caller's own VersionInfo
                // object before conversion, so the caller sees that change afterwards.
                if (info.FieldData == null)
                    info.FieldData = new FieldData[0];
                // Always passes false as the second argument of the wrapped CreateVersion.
                m_connection.CreateVersion(info.FromAppAPI(), false);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void RevertToVersion(string id, string version)
        {
            try
            {
                m_connection.RevertToVersion(id, version);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void ArchiveFile(string id, DateTime expirationDate)
        {
            try
            {
                m_connection.ArchiveFile(id, expirationDate);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override string CreateLink(string parentId, string source, string name)
        {
            try
            {
                return m_connection.CreateLink(parentId, source, name);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void RemoveLink(string id)
        {
            try
            {
                m_connection.RemoveLink(id);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void DropApplicationImpersonalisationTokens(string applicationName)
        {
            try
            {
                m_connection.DropApplicationImpersonalisationTokens(applicationName);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void Impersonate(string token, string applicationName)
        {
            try
            {
                m_connection.Impersonate(token, applicationName);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        /// <summary>
        /// Checks run in this order: a server connection, an existing file, a non-blank
        /// applicationName, and a lifetime of at least one second. For example, a 500 ms TimeSpan
        /// has TotalSeconds 0.5 and is rejected.
        /// </summary>
        public override string RequestImpersonalisationToken(string melveVoExe, string applicationName, string description, TimeSpan lifeTime, IntPtr parentWindow)
        {
            // Only ServerConnection is accepted, because RequestImpersonalisationTokenInternal
            // casts m_connection to that type.
            if (!(m_connection is ServerConnection))
            {
                throw new ConnectionException(ExceptionErrorType.InvalidConnection);
            }

            if (System.IO.File.Exists(melveVoExe) == false)
                throw new ArgumentException("Invalid file name.");

            if (string.IsNullOrWhiteSpace(applicationName))
                throw new ArgumentNullException("applicationName");

            if (lifeTime.TotalSeconds < 1.0)
                throw new ArgumentException("lifeTime");

            try
            {
                AppDomainSetup setup = new AppDomainSetup();
                // ApplicationBase is the executable's directory, so assembly resolution in the new
                // domain looks next to the executable.
                setup.ApplicationBase = System.IO.Path.GetDirectoryName(melveVoExe);
                AppDomain domain = AppDomain.CreateDomain("DMSConnectValidityCheck", AppDomain.CurrentDomain.Evidence, setup);
                try
                {
                    // The check type is instantiated inside the new domain from this assembly's
                    // file, which is CodeBase turned into a local path. The unwrapped object is
                    // then called across the domain boundary with the executable path.
                    if (!((RenlarelSMECheckProxy)domain.CreateInstanceFromAndUnwrap(new Uri(typeof(RenlarelSMECheckProxy).Assembly.CodeBase).LocalPath, typeof(RenlarelSMECheckProxy).FullName)).IsValidRenlarelSMEAssembly(melveVoExe))
                    {
                        throw new Exception("Invalid executable.");
                    }

                }
                finally
                {
                    // The domain is unloaded in finally, whether validation passes or throws.
                    AppDomain.Unload(domain);
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including the "Invalid executable." exception above and
                // AppDomain creation errors, becomes an ArgumentException with the original as its
                // inner exception.
                throw new ArgumentException("Invalid file name.", ex);
            }

            // Reached only when every check and the AppDomain validation have passed.
            return RequestImpersonalisationTokenInternal(melveVoExe, applicationName, description, lifeTime, parentWindow);
        }

        /// <summary>
        /// Starts the executable, obtains its IPC connection, and fills a token request. The
        /// request uses the caller's values, this wrapper's URI, and the server connection's user
        /// names and SessionID. It returns the token from the reply.
        /// </summary>
        public string RequestImpersonalisationTokenInternal(string renlarelSMEExe, string applicationName, string description, TimeSpan lifeTime, IntPtr parentWindow)
        {
            IPCConnection ipc;
            try
            {
                ipc = startDMSUI(renlarelSMEExe);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }

            // startDMSUI returns null when the process exits, times out, or any step throws. No
            // request is sent in that case.
            if (ipc == null)
                throw new Exception("Invalid executable.");

            try
            {
                // This cast throws InvalidCastException when m_connection is not a
                // ServerConnection. RequestImpersonalisationToken checks the type before calling
                // here.
                var sco = (ServerConnection)m_connection;
                var request = ipc.CreateRequest<AppAccess.CreateImpersonalisationTokenRequest>();
                request.ApplicationName = applicationName;
                request.ConnectionUri = URI;
                request.Description = description;
                request.ParentWindow = parentWindow;
                request.LifeTime = lifeTime;
                request.RequestingUserName = sco.UserName;
                request.RequestingUserDisplayName = sco.UserDisplayName;
                request.SessionId = sco.SessionID;

                var result = ipc.AppService.CreateImpersonalisationToken(request);
                // When HandleResult returns false, the request ends as a ConnectionException with
                // UserCancel instead of returning result.Token.
                if (!ipc.HandleResult(result))
                    throw new ConnectionException(ExceptionErrorType.UserCancel);

                return result.Token;
            }
            finally
            {
                // Exit is sent on both success and failure. Any exception from Exit is discarded
                // so it does not replace the returned token or the exception already in flight.
                try
                {
                    ipc.AppService.Exit();
                }
                catch
                {
                }
            }
        }

        internal static IPCConnection FindDMSSession(int processId)
        {
            // The mutex name is a fixed prefix followed by the decimal process id. OpenExisting
            // throws when no such mutex exists, and that yields null.
            string mutexName = "CPKDMS-" + processId.ToString();
            System.Threading.Mutex mutex = null;
            try
            {
                mutex = System.Threading.Mutex.OpenExisting(mutexName);
            }
            catch
            {
                return null;
            }
            // Only the mutex's existence is tested, so this handle is closed at once. Closing it
            // releases only this handle, not the mutex owned by the other process.
            mutex.Close();

            try
            {
                // Any exception from constructing or initializing the IPC connection is swallowed
                // and null is returned. The caller then polls again.
                var connection = new IPCConnection(processId);
                connection.Initialize();
                return connection;
            }
            catch
            {
            }

            return null;
        }

        private static IPCConnection startDMSUI(string renlarelSMEExe)
        {
            // Shell execution is used, and "appconnect" is the only argument passed to the
            // executable.
            var startInfo = new System.Diagnostics.ProcessStartInfo(renlarelSMEExe);
            startInfo.UseShellExecute = true;
            startInfo.Arguments = "appconnect";

            try
            {
                // Job is created lazily here, before the first process starts.
                if (Job == null)
                {
                    try
                    {
                        Job = new Job();
                    }
                    catch
                    { }
                }

                // Disposing the Process object in this using block releases its resources but does
                // not stop the started process.
                using (var process = new System.Diagnostics.Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                    // The handle is added only when Job exists. Process.Handle is valid because
                    // Start has returned.
                    if (Job != null)
                        Job.AddProcess(process.Handle);

                    // Timing uses the local clock and starts after the process has been launched.
                    DateTime now = DateTime.Now;
                    while (!process.HasExited)
                    {
                        // Polls for a session about every 200 ms and returns the first one found.
                        // The loop also ends when the process exits on its own.
                        var conn = FindDMSSession(process.Id);
                        if (conn != null)
                            return conn;

                        System.Threading.Thread.Sleep(200);
                        // About 150 polls of 200 ms, plus lookup time, pass the 30-second limit.
                        // The process is then killed and the loop ends, leading to the null
                        // return.
                        if ((DateTime.Now - now).TotalSeconds > 30.0 /* 30 seconds */)
                        {
                            process.Kill();
                            break;
                        }
                    }
                }
            }
            catch { }
            // Reached after process exit, timeout, or any swallowed exception from starting,
            // adding to Job, or polling.
            return null;
        }

        public override MetaField[] GetFieldData(string[] ids)
        {
            try
            {
                // A null result passes through as null. Otherwise each field is converted in
                // order.
                return m_connection.GetFieldData(ids)?.Select(o => o.ToAppAPI()).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void UpdateFieldData(MetaField data)
        {
            try
            {
                // The single MetaField is converted before the update call.
                m_connection.UpdateFieldData(data.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override string CreateField(string parent, MetaField field)
        {
            try
            {
                // The converted field is created under parent, and the string returned by the
                // wrapped call is returned unchanged.
                return m_connection.CreateField(parent, field.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override string CreateFieldGroup(string parent, string name)
        {
            try
            {
                return m_connection.CreateFieldGroup(parent, name);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void RemoveField(string id)
        {
            try
            {
                m_connection.RemoveField(id);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void RemoveFieldGroup(string id)
        {
            try
            {
                m_connection.RemoveFieldGroup(id);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override Credential[] GetCredentials(string parent)
        {
            try
            {
                // The whole returned collection is converted by one ToAppAPI call, not element by
                // element.
                return m_connection.GetCredentials(parent).ToAppAPI();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override IEnumerable<SearchFileResult> PerformSearch(string query, Dictionary<string, string> options)
        {
            try
            {
                // The Select is deferred, so this try covers only the PerformSearch call itself.
                // Exceptions raised later while the caller enumerates the results are not
                // transformed.
                return m_connection.PerformSearch(query, options).Select(o => o.ToAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        #region User Management
        /// <summary>
        /// Each user-management member converts its argument with FromAppAPI and forwards it.
        /// Exceptions are transformed as elsewhere.
        /// </summary>
        public override string CreateGroup(UserManagementGroup group)
        {
            try
            {
                return m_connection.CreateGroup(group.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override string CreateUser(UserManagementUser user)
        {
            try
            {
                return m_connection.CreateUser(user.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void DeleteGroup(string groupID)
        {
            try
            {
                m_connection.DeleteGroup(groupID);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void DeleteUser(string userID)
        {
            try
            {
                m_connection.DeleteUser(userID);
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override UserManagementGroup[] GetAllGroups()
        {
            try
            {
                // Projected without a null check, so the wrapped call has to return a sequence.
                // GetAllPasswordPolicies and GetAllUser below behave the same way.
                return m_connection.GetAllGroups().Select(o => o.ToAppAPI()).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override UserManagementPasswordPolicy[] GetAllPasswordPolicies()
        {
            try
            {
                return m_connection.GetAllPasswordPolicies().Select(p => p.ToAppAPI()).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override UserManagementUser[] GetAllUser()
        {
            try
            {
                return m_connection.GetAllUser().Select(u => u.ToAppAPI()).ToArray();
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void ModifyGroup(UserManagementGroup group)
        {
            try
            {
                m_connection.ModifyGroup(group.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void ModifyUser(UserManagementUser user)
        {
            try
            {
                m_connection.ModifyUser(user.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }

        public override void UnlockUser(UserManagementUser user)
        {
            try
            {
                // The full user object is converted and passed to the wrapped UnlockUser, not just
                // an id.
                m_connection.UnlockUser(user.FromAppAPI());
            }
            catch (Exception ex) when (ExcpetionHandling.NeedsExceptionTransform(ex))
            {
                throw ExcpetionHandling.TransformException(ex);
            }
        }
        #endregion
    }
}
