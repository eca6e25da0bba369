/*
 * Defines the abstract client API for a document management store: subclasses implement login,
 * file, folder, metadata, credential, user-management and search operations, while this base class
 * owns the notification events and the factory methods. The static Create methods check their
 * arguments and each wrap a lower-level DMS connection in a DirectConnection, reading the static
 * AppId at that moment, so AppId must be set beforehand to reach that connection. Subclasses
 * report server-side changes through the protected On methods, which raise the stored event
 * delegates. Disposal follows the standard pattern: Dispose() and the finalizer both route into
 * the virtual Dispose(bool) that subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// Being abstract, it cannot be instantiated; the factories below return a DirectConnection,
    /// and every store operation is implemented by the subclass, so its exceptions and threading
    /// behaviour come from there.
    /// </summary>
    public abstract class Connection : IDisposable
    {
        /// <summary>Id of the root folder of the store (016 takes it for "no folder").</summary>
        public const string ROOT_PATH = "00000000-0000-4000-a000-000000000000";

        #region Events

        /// <summary>
        /// Each event keeps its handlers in a private delegate field with explicit add/remove
        /// accessors; subclasses cannot raise an event directly and instead call the matching
        /// protected On method near the end of the class, which invokes this field.
        /// </summary>
        private EventHandler<SessionLostEventArgs> sessionLost;

        /// <summary>
        /// Called when the connection is lost due to an error
        /// </summary>
        public event EventHandler<SessionLostEventArgs> SessionLost
        {
            add { this.sessionLost += value; }
            remove { this.sessionLost -= value; }
        }

        private EventHandler connectionStatusChanged;

        /// <summary>
        /// Called when the connection status of this object changes.
        /// </summary>
        public event EventHandler ConnectionStatusChanged
        {
            add { this.connectionStatusChanged += value; }
            remove { this.connectionStatusChanged -= value; }
        }

        private EventHandler<ItemNotificationEventArgs> itemAdded;

        /// <summary>
        /// Called when one or more items are added at the specified location.
        /// </summary>
        public event EventHandler<ItemNotificationEventArgs> ItemAdded
        {
            add { this.itemAdded += value; }
            remove { this.itemAdded -= value; }
        }

        private EventHandler<ItemNotificationEventArgs> itemChanged;

        /// <summary>
        /// Called when one or more items are modified at the specified location.
        /// </summary>
        public event EventHandler<ItemNotificationEventArgs> ItemChanged
        {
            add { this.itemChanged += value; }
            remove { this.itemChanged -= value; }
        }

        private EventHandler<ItemNotificationEventArgs> itemCredentialsChanged;

        /// <summary>
        /// Called when the credential information of one or more items is modified at the specified location.
        /// </summary>
        public event EventHandler<ItemNotificationEventArgs> ItemCredentialsChanged
        {
            add { this.itemCredentialsChanged += value; }
            remove { this.itemCredentialsChanged -= value; }
        }

        private EventHandler<ItemNotificationEventArgs> itemLockChanged;

        /// <summary>
        /// Called when the item lock information of one or more items is modified at the specified location.
        /// </summary>
        public event EventHandler<ItemNotificationEventArgs> ItemLockChanged
        {
            add { this.itemLockChanged += value; }
            remove { this.itemLockChanged -= value; }
        }

        private EventHandler<ItemNotificationEventArgs> itemRemoved;

        /// <summary>
        /// Called when one or more items are removed at the specified location.
        /// </summary>
        public event EventHandler<ItemNotificationEventArgs> ItemRemoved
        {
            add { this.itemRemoved += value; }
            remove { this.itemRemoved -= value; }
        }

        private EventHandler<SecondFactorEventArgs> secondFactorRequired;
        
        /// <summary>
        /// Called when a second factor is required to complete an authentication.
        /// </summary>
        public event EventHandler<SecondFactorEventArgs> SecondFactorRequired
        {
            add { this.secondFactorRequired += value; }
            remove { this.secondFactorRequired -= value; }
        }

        private EventHandler<CustomNotificationEventArgs> customNotification;

        /// <summary>
        /// Called when a user-specified notification is sent by the server.
        /// </summary>
        public event EventHandler<CustomNotificationEventArgs> CustomNotification
        {
            add { this.customNotification += value; }
            remove { this.customNotification -= value; }
        }

        #endregion

        #region Properties/Methods

        /// <summary>
        /// Current status of the connection.
        /// </summary>
        public abstract ConnectionStatus Status { get; }

        public abstract ConnectionConfiguration Configuration { get; }

        public abstract Uri URI { get; }

        public abstract string ConnectionId { get; }

        public abstract string UserName { get; }

        public abstract string ConnectionName { get; }

        public abstract string UserDisplayName { get; }

        public abstract void Disconnect();

        /// <summary>
        /// The core login overload; secondFactor may be null, which is what the shorter overload
        /// below passes, and the SecondFactorRequired event is there for a subclass to signal that
        /// one is needed.
        /// </summary>
        public abstract void Login(string username, string password, string secondFactor, params LoginParameter[] param);

        /// <summary>
        /// Forwards to the abstract overload with a null second factor, so the subclass's
        /// four-argument implementation also governs this call unless a subclass overrides this one
        /// too.
        /// </summary>
        public virtual void Login(string username, string password, params LoginParameter[] param)
        {
            this.Login(username, password, null, param);
        }

        public abstract void ChangePassword(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param);

        /// <summary>
        /// Same pattern as Login: forwards with a null second factor to the abstract overload.
        /// </summary>
        public virtual void ChangePassword(string username, string oldPassword, string newPassword, params LoginParameter[] param)
        {
            this.ChangePassword(username, oldPassword, newPassword, null, param);
        }

        #region Impersonalisation

        public abstract string RequestImpersonalisationToken(string melveVoExe, string applicationName, string description, TimeSpan lifeTime, IntPtr parentWindow);

        public abstract void DropApplicationImpersonalisationTokens(string applicationName);

        public abstract void Impersonate(string token, string applicationName);

        #endregion

        #region Files

        public abstract void DownloadToStream(FileDataInfo fi, Stream stream);

        public abstract void DownloadToStream(VersionInfo vi, Stream stream);

        public abstract string CreateFile(string parentId, string name, Stream stream);

        public abstract string CreateLink(string parentId, string source, string name);

        public abstract void RemoveLink(string id);

        public abstract void UpdateFile(string fileId, Stream stream);

        #endregion

        #region Search

        public abstract EntriesResult GetChildEntries(string parent, FileSystemEntryType types);

        public abstract FileSystemEntry[] GetEntries(params string[] ids);

        #endregion

        #region IMS

        public abstract void RenameEntry(string id, string newName);

        public abstract string CopyEntry(string id, string destinationDir, string destinationName = null);

        public abstract void MoveEntry(string id, string newName, string newParent);

        public abstract EntryLock AcquireLock(string item, bool noExceptions, bool customEntry = false);

        public abstract EntryLock AcquireLock(string[] items, bool noExceptions);

        public abstract string CreateFolder(string parent, FolderInfo info);

        public abstract FolderInfo[] GetFolders(params string[] ids);

        public abstract void ModifyFolder(FolderInfo info);

        public abstract FileDataInfo[] GetFiles(params string[] ids);

        public abstract void ModifyFile(FileDataInfo info);

        public abstract VersionInfo[] GetVersions(string[] ids);

        public abstract void RemoveFile(string id, bool ignoreDeps);

        public abstract void DestroyFile(string id, bool ignoreDeps, string comment = null);

        public abstract void RemoveFolder(string id);

        public abstract void CreateVersion(VersionInfo info);

        public abstract void RevertToVersion(string id, string version);

        public abstract void ArchiveFile(string id, DateTime expirationDate);

        public abstract MetaField[] GetFieldData(string[] ids);

        public abstract void UpdateFieldData(MetaField data);

        public abstract string CreateField(string parent, MetaField field);

        public abstract string CreateFieldGroup(string parent, string name);

        public abstract void RemoveField(string id);

        public abstract void RemoveFieldGroup(string id);

        #endregion

        #region Credentials

        public abstract Credential[] GetCredentials(string parent);

        public abstract Credential[] GetConnectionCredentials();

        public abstract GetCredRulesResult GetCredRules(string parent);

        public abstract void SaveCredRules(string parent, CredRule[] rules, bool stopInheritance);

        public abstract CredRule[] GetConnectionRules();

        public abstract void SaveConnectionRules(CredRule[] rules);

        public abstract CredObject[] GetCredObjects(string parent, CredObjectType[] types);

        #endregion

        #region OCR

        public abstract void OcrFile(string fileId);

        #endregion

        #region User Management

        public abstract string CreateGroup(UserManagementGroup group);

        public abstract string CreateUser(UserManagementUser user);

        public abstract void DeleteGroup(string groupID);

        public abstract void DeleteUser(string userID);

        public abstract void ModifyGroup(UserManagementGroup group);

        public abstract void ModifyUser(UserManagementUser user);

        public abstract void UnlockUser(UserManagementUser user);

        public abstract UserManagementGroup[] GetAllGroups();

        public abstract UserManagementUser[] GetAllUser();

        public abstract UserManagementPasswordPolicy[] GetAllPasswordPolicies();

        #endregion

        #region CMIS

        /// <summary>
        /// Performs a full-text search with conditions in SQLServer-Fulltext syntax. Currently this is unstructured
        /// enough to not require a custom object type.
        /// 
        /// Do note, this is a very direct API access, not the building block for a general CMIS connection. 
        /// </summary>
        /// <param name="query">The query in full-text SQLServer syntax</param>
        /// <param name="options">Search options</param>
        public abstract IEnumerable<SearchFileResult> PerformSearch(string query, Dictionary<string, string> options);

        #endregion

        #endregion

        #region Static

        /// <summary>
        /// Read by CreateServerConnection and CreateCloudConnection when they build the underlying
        /// connection; setting it afterwards does not reach connections already created, because
        /// the string value is handed over at construction.
        /// </summary>
        public static string AppId { get; set; }

        /// <summary>
        /// Initializes the API and the underlying protocol
        /// </summary>
        public static void InitializeAPI(string apiKey)
        {
            // Forwards the key unchanged to the lower-level DMS library; nothing is checked here.
            MelnoTec.DMS.Connection.DMSConnection.InitializeAPI(apiKey);
        }

        /// <summary>
        /// Checks run in order: a null name gives ArgumentNullException, an empty or whitespace
        /// name gives ArgumentException, then the same two checks on uri, then the format check.
        /// For example, name "Main" with uri "   " fails at the whitespace check before any URI
        /// parsing.
        /// </summary>
        public static Connection CreateServerConnection(string name, string uri)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Resource empty or whitespace only");

            if (uri == null)
                throw new ArgumentNullException("uri");

            if (String.IsNullOrWhiteSpace(uri))
                throw new ArgumentException("Connection URI empty or whitespace only");

            // Only absolute, well-formed URIs pass: a relative string such as "dms/server", or one
            // containing unescaped spaces, throws UriFormatException here.
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                throw new System.UriFormatException("Malformed connection URI");

            // Wraps a new ServerConnection built with the current AppId; keepOpen is fixed to
            // false here, whereas CreateDMSConnection lets the caller choose it.
            return new DirectConnection(new MelnoTec.DMS.Connection.ServerConnection(name, uri, Connection.AppId, null, null, null), false);
        }

        /// <summary>
        /// Checks like CreateServerConnection but with an account in place of a URI, and applies no
        /// format check to the account; a null redirectorDict is accepted and passed through
        /// unchanged.
        /// </summary>
        public static Connection CreateCloudConnection(string name, string account, Dictionary<string,string> redirectorDict = null)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (String.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Resource empty or whitespace only");

            if (account == null)
                throw new ArgumentNullException("account");

            if (String.IsNullOrWhiteSpace(account))
                throw new ArgumentException("Account empty or whitespace only");

            // Same wrapping as the server case, with CloudConnection given the AppId and the
            // redirector dictionary.
            return new DirectConnection(new MelnoTec.DMS.Connection.CloudConnection(name, account, Connection.AppId, redirectorDict, null, null), false);
        }

        /// <summary>
        /// Wraps an existing lower-level connection without any argument checks, so a null
        /// connection is not rejected here; keepOpen goes to DirectConnection unchanged.
        /// </summary>
        public static Connection CreateDMSConnection(MelnoTec.DMS.Connection.DMSConnection connection, bool keepOpen)
        {
            return new DirectConnection(connection, keepOpen);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs only if Dispose() was never completed, since Dispose suppresses finalization;
        /// passing false tells overrides not to touch other managed objects.
        /// </summary>
        ~Connection()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Calls the virtual cleanup with true and only then suppresses finalization, so the
        /// finalizer does not run a second pass; if Dispose(true) throws, the finalizer stays
        /// registered.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty in the base class; subclasses override it to release their resources, and it runs
        /// again each time Dispose() is called because nothing here records that disposal already
        /// happened.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion

        /// <summary>
        /// Invokes the handlers synchronously on the caller's thread with this connection as
        /// sender; with no handlers attached it does nothing.
        /// </summary>
        protected void OnSessionLost(SessionLostEventArgs args)
        {
            if (this.sessionLost != null)
                this.sessionLost(this, args);
        }

        /// <summary>
        /// Wraps each raw dictionary in an EntryNotifcation through a deferred Select, so the
        /// conversion happens only when the sequence is enumerated. With no handler attached the
        /// notifications are not touched at all; with one attached, a null sequence throws
        /// ArgumentNullException from Select. The four On methods below for changed, credential,
        /// lock and removed notifications work the same way for their own events.
        /// </summary>
        protected void OnItemAdded(string parent, IEnumerable<Dictionary<string,string>> notifications)
        {
            if (this.itemAdded != null)
                this.itemAdded(this, new ItemNotificationEventArgs(parent, notifications.Select(a => new EntryNotifcation(a))));
        }

        protected void OnItemChanged(string parent, IEnumerable<Dictionary<string,string>> notifications)
        {
            if (this.itemChanged != null)
                this.itemChanged(this, new ItemNotificationEventArgs(parent, notifications.Select(a => new EntryNotifcation(a))));
        }

        protected void OnItemCredentialsChanged(string parent, IEnumerable<Dictionary<string,string>> notifications)
        {
            if (this.itemCredentialsChanged != null)
                this.itemCredentialsChanged(this, new ItemNotificationEventArgs(parent, notifications.Select(a => new EntryNotifcation(a))));
        }

        protected void OnItemLockChanged(string parent, IEnumerable<Dictionary<string,string>> notifications)
        {
            if (this.itemLockChanged != null)
                this.itemLockChanged(this, new ItemNotificationEventArgs(parent, notifications.Select(a => new EntryNotifcation(a))));
        }

        protected void OnItemRemoved(string parent, IEnumerable<Dictionary<string,string>> notifications)
        {
            if (this.itemRemoved != null)
                this.itemRemoved(this, new ItemNotificationEventArgs(parent, notifications.Select(a => new EntryNotifcation(a))));
        }

        /// <summary>
        /// Sends EventArgs.Empty, so handlers have to read Status to learn the new state.
        /// </summary>
        protected void OnConnectionStatusChanged()
        {
            if (this.connectionStatusChanged != null)
                this.connectionStatusChanged(this, EventArgs.Empty);
        }

        protected void OnSecondFactorRequired(SecondFactorEventArgs args)
        {
            if (this.secondFactorRequired != null)
                this.secondFactorRequired(this, args);
        }

        protected void OnCustomNotification(CustomNotificationEventArgs args)
        {
            if (this.customNotification != null)
                this.customNotification(this, args);
        }
    }
}
