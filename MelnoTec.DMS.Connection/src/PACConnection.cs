/*
 * Connects the DMS layer to one local PAC repository file. Login opens the file into m_pac, and
 * many operations then forward to that PACFile, converting data both ways with the ToDMSType and
 * ToPACType extensions. Events raised by the PACFile are subscribed when PacFile is assigned and
 * re-raised as DMS item notifications through m_eventDispatcher. Locking combines per-connection
 * session locks, counted in m_activeLocks, with permanent locks stored in the PAC, and GetLockInfo
 * merges both into one LockInfo. Search parses the query into an expression, collects hits per
 * file GUID as VersionList objects and narrows them to per-version results capped at
 * MaxSearchResults. User management, impersonation, mail, two-factor and configuration-part
 * members return null, do nothing or throw.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;

using FileYea = System.Tuple<MelnoTec.DMS.Connection.Types.FileDataInfo, MelnoTec.DMS.PAC.PacFileInfo>;

#endregion

namespace MelnoTec.DMS.Connection {
    /// <summary>
    /// Works on one repository file at a time. m_filename and m_project keep the last known path
    /// and project name, so Filename and Name still answer while nothing is open.
    /// </summary>
    public class PACConnection : SyncDMSConnection {
        static Dictionary<PACConnection, PacFavorite> m_favorites = new Dictionary<PACConnection, PacFavorite>();
        
        /// <summary>
        /// Upper bound on the SearchFileResult items that PerformSearchInternal yields before it
        /// emits one trailing null and stops.
        /// </summary>
        public const int MaxSearchResults = 1000;

        /// <summary>
        /// The credential-object, rule, connection-rule, server-information and saved-login members
        /// that follow return null from their getters, and their save and drop members do nothing.
        /// </summary>
        internal override CredObject[] GetCredObjectsInternal(string parent, CredObjectType[] types) {
            return null;
        }

        internal override CredRule[] GetCredRulesInternal(string obj, out bool stopInheritance, out bool? hideInaccesible) {
            stopInheritance = false;
            hideInaccesible = null;
            return null;
        }

        internal override void SaveCredRulesInternal(string obj, CredRule[] rules, bool stopInheritance, bool? hideInaccessible, string sourceName, string sourceDisplayName) { }
        internal override void SaveCredRulesInternal(SaveRulesInfo[] saveRulesInfo) {}

        /// <summary>
        /// Rights are the same for every object and obj is never consulted: the read-only set if
        /// the repository was opened read-only, the full set otherwise.
        /// </summary>
        internal override Credential[] GetCredentialsInternal(string obj) {
            return m_pac.ReadOnly ? ReadOnlyCredentials : AllCredentials;
        }
        internal override CredRule[] GetConnectionRulesInternal() {
            return null;
        }

        internal override void SaveConnectionRulesInternal(CredRule[] rules) {
        }

        internal override IEnumerable<Credential> GetConnectionCredentialsInternal() {
            return null;
        }

        internal override ServerInformations GetServerInformationInternal() {
            return null;
        }

        internal override IEnumerable<SavedLogin> GetSavedLoginsInternal() {
            return null;
        }

        internal override void DropSavedLoginsInternal(SavedLogin[] logins) {
        }

        /// <summary>
        /// Session-lock reference counts per entry id, guarded by lock(m_activeLocks). An id is
        /// present only while its count is at least one, and GetLockInfo treats its presence as an
        /// own session lock.
        /// </summary>
        Dictionary<string, int> m_activeLocks = new Dictionary<string, int>();
        /// <summary>
        /// PAC events are re-posted here, so DMS listeners run from this dispatcher and not inside
        /// the PAC's own event call.
        /// </summary>
        ThreadDispatcher m_eventDispatcher = new ThreadDispatcher("PAC event dispatcher");
        /// <summary>
        /// The open repository, or null when disconnected. Assign it only through the PacFile
        /// setter so the event handlers move along with it.
        /// </summary>
        PACFile m_pac;
        /// <summary>
        /// Only the most recently started copy or delete job is kept; the job-control methods
        /// ignore every other id.
        /// </summary>
        BackgroundJob m_bgJob;
        string m_filename;
        string m_project;
        /// <summary>
        /// Serialises login, disconnect, SavePac and Status, so none of them observes a repository
        /// that is half opened or half closed.
        /// </summary>
        object m_connectLock = new object();
        /// <summary>
        /// Semicolon-separated placeholder template handed to JournalCreator. SaveJournalTo renders
        /// each journal entry with these fields in this order.
        /// </summary>
        readonly string journal_format = "{NUMBER};{ID};{DATE};{TIME};{USER};{IP};{SESSION};{ACTION};{TYPE};{ENTRY_ID};{PATH};{FILENAME};{VERSION};{STATE};{CREATED};{ARCHIVED};{EXPIRATION};{OLD_NAME};{OLD_PATH};{LOGIN_RESULT};{OPERATION_ID}";

        /// <summary>
        /// Only records the path and project name; the file is not opened until LoginInternal runs.
        /// </summary>
        public PACConnection(string filename, string project, string appId)
            : base(appId) {
            m_filename = filename;
            m_project = project;
        }

        /// <summary>
        /// Starts with a new repository from PACFile.NewPac and an empty path. Assigning it through
        /// the PacFile setter subscribes the events, copies the filename and project from the new
        /// PAC and queues a new-session notification.
        /// </summary>
        public PACConnection(string appId)
            : base(appId) {
            m_filename = "";
            m_project = "";
            PacFile = PACFile.NewPac(Singleton<DummyProgressStatus>.Instance, "", true);
        }

        /// <summary>
        /// Raises the base class new-session notification for this connection. The PacFile setter
        /// queues this on the thread pool after each assignment of a non-null PAC.
        /// </summary>
        public void DoNewSession() {
            DoNewSession(this);
        }

        /// <summary>
        /// Prefers the open file's own path and falls back to m_filename, which DisconnectInternal
        /// refreshes before it drops the PAC.
        /// </summary>
        public string Filename {
            get {
                PACFile pf = PacFile;
                return pf != null ? pf.Filename : m_filename;
            }
        }


        public override string Name {
            get {
                PACFile pf = PacFile;
                return pf != null ? pf.Project : m_project;
            }
            // Goes through SavePac, so renaming the project while disconnected throws the not-open
            // PACException before m_project is changed.
            set {
                SavePac.Project = value;
                m_project = value;
            }
        }

        /// <summary>
        /// While open, the configuration is derived fresh from the PAC on every read. The setter
        /// only updates the base value, and that value is reported again once the repository is
        /// closed.
        /// </summary>
        public override ConnectionConfiguration Configuration {
            get {
                if (IsOpen(false))
                    return PACTypeConversions.ToDMSConfig(m_pac);
                else
                    return base.Configuration;
            }
            internal set {
                base.Configuration = value;
            }
        }

        public PACFile PacFile {
            get {
                return m_pac;
            }
            // Order matters here. The handlers leave the old PAC before m_pac is replaced, so a
            // replaced or closed file can no longer raise notifications on this connection.
            // Setting null only detaches. Setting a PAC attaches all nine handlers, snapshots its
            // filename and project, runs the soft disk-quota check and queues DoNewSession so it
            // runs off the caller's thread.
            private set {
                if (m_pac != null) {
                    m_pac.ItemAdded -= OnItemAdded;
                    m_pac.ItemRemoved -= OnItemRemoved;
                    m_pac.ItemChanged -= OnItemChanged;
                    m_pac.FavoriteAdded -= OnFavoriteAdded;
                    m_pac.FavoriteRemoved -= OnFavoriteRemoved;
                    m_pac.LockAdded -= OnLockAdded;
                    m_pac.LockRemoved -= OnLockRemoved;
                    m_pac.Changed -= OnPacChanged;
                    m_pac.DiskQuotaInformation -= OnPacDiskQuotaInformation;
                }
                m_pac = value;
                if (m_pac != null) {
                    m_pac.ItemAdded += OnItemAdded;
                    m_pac.ItemRemoved += OnItemRemoved;
                    m_pac.ItemChanged += OnItemChanged;
                    m_pac.FavoriteAdded += OnFavoriteAdded;
                    m_pac.FavoriteRemoved += OnFavoriteRemoved;
                    m_pac.LockAdded += OnLockAdded;
                    m_pac.LockRemoved += OnLockRemoved;
                    m_pac.Changed += OnPacChanged;
                    m_pac.DiskQuotaInformation += OnPacDiskQuotaInformation;
                    m_filename = m_pac.Filename;
                    m_project = m_pac.Project;
                    m_pac.CheckDiskQuotaSoft();
                    ThreadPool.QueueUserWorkItem(x => DoNewSession());
                }
            }
        }

        /// <summary>
        /// With no file open, falls back to PACFile.CurrentUserId.
        /// </summary>
        public override string ServerUserId {
            get {
                PACFile pf = PacFile;
                return pf!=null?pf.FileUserId:PACFile.CurrentUserId;
            }
        }

        /// <summary>
        /// Empty string when no repository is open or when the open PAC has no id.
        /// </summary>
        public override string ConnectionId {
            get {
                return PacFile?.Id??"";
            }
        }


        public override string Uri {
            get {
                if(String.IsNullOrEmpty(Filename)) {
                    return "";
                }

                Uri uri = new Uri(Filename);
                return uri.AbsoluteUri;
            }
        }

        public override ConnectionStatus Status {
            get {
                // Waits at most 500 ms for m_connectLock. If a login or disconnect holds it
                // longer, the status reads Disconnected and the caller is not blocked.
                if (!Monitor.TryEnter(m_connectLock, 500))
                    return ConnectionStatus.Disconnected;
                try {
                    if (!IsOpen(false))
                        return ConnectionStatus.Disconnected;
                    return ConnectionStatus.Connected;
                } finally {
                    Monitor.Exit(m_connectLock);
                }
            }
        }

        /// <summary>
        /// Merges two lock sources. A session count in m_activeLocks yields SessionLock, OwnLock
        /// and SameUser with the current user as LockedBy. A permanent lock on the PAC entry adds
        /// PermanentLock, replaces LockId and LockedBy, and adds OwnLock and SameUser only when its
        /// user id equals the file user id. Null means neither source knows a lock. Example:
        /// another user's permanent lock plus our session lock gives all four flags, with LockedBy
        /// naming that other user.
        /// </summary>
        internal LockInfo GetLockInfo(string id) {
            LockInfo info = null;
            if (m_activeLocks.ContainsKey(id)) {
                info = new LockInfo();
                info.LockId = null;
                info.LockedBy = PACFile.CurrentUser;
                info.Flags = LockFlags.SessionLock | LockFlags.OwnLock | LockFlags.SameUser;
            }
            PACFile pf = PacFile;
            if (pf != null) {
                PacLockInfo pInfo = pf.GetEntry(id)?.Lock;
                if (pInfo != null) {
                    if (info == null)
                        info = new LockInfo();
                    info.LockId = pInfo.Id;
                    info.Expires = DateTime.MaxValue;
                    info.LockTimestamp = pInfo.Timestamp;
                    info.Flags |= LockFlags.PermanentLock;
                    info.LockedBy = pInfo.User;
                    if (pInfo.UserId == pf.FileUserId)
                        info.Flags |= LockFlags.OwnLock | LockFlags.SameUser;
                }
            }
            return info;
        }

        /// <summary>
        /// Reports whether a PAC is open. With throwEx set it throws the not-open PACException
        /// (code 1010) instead of returning false.
        /// </summary>
        bool IsOpen(bool throwEx) {
            if ((PacFile == null) && throwEx)
                throw new PACException(PACException.PACErrorType.NotOpen, 1010, this);
            return PacFile != null;
        }

        /// <summary>
        /// Snapshot of the open PAC taken under m_connectLock. It throws when nothing is open, so
        /// callers never receive null.
        /// </summary>
        PACFile SavePac {
            get {
                PACFile pac;
                lock (m_connectLock) {
                    IsOpen(true);
                    pac = PacFile;
                }
                return pac;
            }
        }

        /// <summary>
        /// Builds the parameters for ItemLockChanged notifications: the entry's parent when the
        /// entry exists, the item id, and for a permanent lock its lock id and user. Without lock
        /// info, the lock user is the file user when a repository is open, or the current user when
        /// none is. Callers add the action key themselves.
        /// </summary>
        Dictionary<string, string> LockChangeParams(string id, PacLockInfo info) {
            var param = new Dictionary<string, string>();
            PACFile pf = PacFile;
            if (pf != null) {
                var entry = pf.GetEntry(id);
                if (entry != null) {
                    param["parent"] = entry.Parent;
                }
            }
            param["item"] = id;
            if (info != null) {
                param["lockid"] = info.Id;
                param["lockuser"] = info.UserId;
            }
            else if (pf != null) {
                param["lockuser"] = PacFile.FileUserId;
            }
            else {
                param["lockuser"] = PACFile.CurrentUserId;
            }
            return param;
        }

        /// <summary>
        /// Each PAC event handler converts its arguments and hands the DMS notification to
        /// m_eventDispatcher with BeginInvoke, so no listener code runs inside the PAC's event
        /// call.
        /// </summary>
        void OnItemAdded(object sender, PACEntryEventArgs a) {
            m_eventDispatcher.BeginInvoke(new Action(() => {
                DoItemNotifications(this, a.ToDMSType(DMSItemNotification.NotificationType.ItemAdded));
            })
            );
        }

        /// <summary>
        /// Besides notifying, this discards any session-lock count for the removed item, so
        /// m_activeLocks keeps no entry for an id that no longer exists.
        /// </summary>
        void OnItemRemoved(object sender, PACEntryEventArgs a) {
            m_eventDispatcher.BeginInvoke(new Action(() => {
                lock (m_activeLocks) {
                    if(m_activeLocks.ContainsKey(a.Item)) {
                        m_activeLocks.Remove(a.Item);
                    }
                }
                DoItemNotifications(this, a.ToDMSType(DMSItemNotification.NotificationType.ItemRemoved));
            })
            );
        }

        void OnItemChanged(object sender, PACEntryEventArgs a) {
            m_eventDispatcher.BeginInvoke(new Action(() => {
                DoItemNotifications(this, a.ToDMSType(DMSItemNotification.NotificationType.ItemChanged));
            })
            );
        }

        void OnFavoriteAdded(object sender, PACEntryEventArgs a) {
            m_eventDispatcher.BeginInvoke(new Action(() => {
                DoItemNotifications(this, a.ToDMSType(DMSItemNotification.NotificationType.FavoriteAdded));
            })
            );
        }

        void OnFavoriteRemoved(object sender, PACEntryEventArgs a) {
            m_eventDispatcher.BeginInvoke(new Action(() => {
                DoItemNotifications(this, a.ToDMSType(DMSItemNotification.NotificationType.FavoriteRemoved));
            })
            );
        }

        /// <summary>
        /// Params[0] carries the PacLockInfo of the permanent lock. The action add_pernament marks
        /// a permanent lock being set, while session locks use add_session.
        /// </summary>
        void OnLockAdded(object sender, PACEntryEventArgs a) {
            m_eventDispatcher.BeginInvoke(new Action(() => {
                var param = LockChangeParams(a.Item, (PacLockInfo)a.Params[0]);
                param["action"] = "add_pernament";
                DoItemNotifications(this, new DMSItemNotificationEventArgs(new[] {
                new DMSItemNotification(DMSItemNotification.NotificationType.ItemLockChanged, param)
            }));
            })
            );
        }

        /// <summary>
        /// Counterpart of OnLockAdded. The lock info still comes from Params[0], and drop_pernament
        /// is the action sent.
        /// </summary>
        void OnLockRemoved(object sender, PACEntryEventArgs a) {
            m_eventDispatcher.BeginInvoke(new Action(() => {
                var param = LockChangeParams(a.Item, (PacLockInfo)a.Params[0]);
                param["action"] = "drop_pernament";
                DoItemNotifications(this, new DMSItemNotificationEventArgs(new[] {
                new DMSItemNotification(DMSItemNotification.NotificationType.ItemLockChanged, param)
            }));
            })
            );
        }

        /// <summary>
        /// A repository-wide change carries no item, so it is reported as an ItemChanged
        /// notification for the fixed id set below.
        /// </summary>
        void OnPacChanged(object sender, EventArgs a) {
            m_eventDispatcher.BeginInvoke(new Action(() => {
                Dictionary<string, string> paramRoot = new Dictionary<string, string>();
                paramRoot["id"] = "00000000-0000-4000-a000-000000000000";
                DoItemNotifications(this, new DMSItemNotificationEventArgs(new[] { new DMSItemNotification(DMSItemNotification.NotificationType.ItemChanged, paramRoot)}));
            })
            );
        }

        /// <summary>
        /// Passes the quota data through unchanged, wrapped in the DMS argument type.
        /// </summary>
        void OnPacDiskQuotaInformation(object sender, PACDiskQuotaNotificationArgs args) {
            m_eventDispatcher.BeginInvoke(new Action(() => 
                {
                    OnDiskQuotaInformation(this, new DMSDiskQuotaNotificationArgs(args.Args));
                }
            ));
        }

        /// <summary>
        /// Throws NoJournal (-1001) before the target file is opened when there are no journal
        /// entries. Each entry is rendered with journal_format and stamped with ServerUserId, and
        /// the using block disposes the writer even if an entry fails.
        /// </summary>
        public void SaveJournalTo(string filename) {
            if(!PacFile.HasJournalEntries) {
                throw new PACException(PACException.PACErrorType.NoJournal, -1001, this);
            }

            using(JournalCreator journalCreator = new JournalCreator(journal_format, filename)) {
                foreach(PacJournalEntry entry in PacFile.GetJournalEntries()) {
                    journalCreator.PrintEntry(entry.ToJournalEntry(this.ServerUserId));
                }
            }
        }

        /// <summary>
        /// Verification is delegated entirely to JournalCreator and needs no open repository.
        /// </summary>
        public static bool VerifyJournal(String filename) {
            return JournalCreator.VerifyJournal(filename);
        }


        /// <summary>
        /// Reports the operating-system login name, whether or not a repository is open.
        /// </summary>
        public override string UserName {
            get {
                return Environment.UserName;
            }
        }

        public override string UserDisplayName {
            get {
                return PACFile.CurrentUser;
            }
        }

        internal override QueryableResult<IDashboardEntry> GetDashboardInternal()
        {
            return null;
        }

        internal override DateTime GetDashboardLastChangedInternal()
        {
            return DateTime.MinValue;
        }

        internal override Task<DateTime> GetDashboardLastChangedInternalAsync()
        {
            return Task.FromResult<DateTime>(DateTime.MinValue);
        }

        /// <summary>
        /// Opens the repository under m_connectLock. If one is already open the call returns
        /// without doing anything. An empty m_filename fails with InternalError before any open
        /// attempt.
        /// </summary>
        internal override void LoginInternal(Common.IProgressStatus progress, string username, string password, string secondFactor, params LoginParameter[] param) {
            lock (m_connectLock) {
                if (!IsOpen(false)) {
                    if (String.IsNullOrEmpty(m_filename))
                        throw new DMSLoginException(LoginResultType.InternalError);
                    Logging.WriteDebug("Open repository attempt:" + Filename);
                    // A path whose extension is .pac, compared case-insensitively, is rejected
                    // with InvalidFormat before any open attempt.
                    if (String.Equals(Path.GetExtension(m_filename), ".pac", StringComparison.InvariantCultureIgnoreCase)) {
                        throw new DMSLoginException(LoginResultType.InvalidFormat);
                    }
                    PACFile pf = null;
                    PACFile.OpenType ot = PACFile.OpenType.Normal;
                    // When several open modes are passed, the first match in this order wins:
                    // ReadOnly, DoRecovery, IgnoreRecovery, PerformUpgrade. With none of them the
                    // mode stays Normal.
                    if (param.Any(p => { return p == LoginParameter.ReadOnly; }))
                        ot = PACFile.OpenType.ReadOnly;
                    else if (param.Any(p => { return p == LoginParameter.DoRecovery; }))
                        ot = PACFile.OpenType.Recover;
                    else if (param.Any(p => { return p == LoginParameter.IgnoreRecovery; }))
                        ot = PACFile.OpenType.IgnoreRecover;
                    else if (param.Any(p => { return p == LoginParameter.PerformUpgrade; }))
                        ot = PACFile.OpenType.PerformUpgrade;
                    try {
                        pf = PACFile.Open(progress, m_filename, password, ot);
                        m_project = pf.Project;
                    }
                    catch (PacException pexp) {
                        // Known PAC failures map to specific login results. Any other PAC error is
                        // logged with its type, id and sub-message and reported as Failed.
                        switch (pexp.Type) {
                            case PacErrorType.Already_Open:
                                throw new DMSLoginException(LoginResultType.AlreadyOpen, pexp);
                            case PacErrorType.Requires_Upgrade:
                                throw new DMSLoginException(LoginResultType.NeedsUpgrade, pexp);
                            case PacErrorType.Not_Closed_Recoverable:
                                throw new DMSLoginException(LoginResultType.NotClosedRecoverable, pexp);
                            case PacErrorType.Not_Closed_NoRecover:
                                throw new DMSLoginException(LoginResultType.NotClosedNotRecoverable, pexp);
                            case PacErrorType.Wrong_Password:
                                throw new DMSLoginException(LoginResultType.WrongUsernameOrPassword, pexp);
                            case PacErrorType.User_Lacks_Permission:
                                throw new DMSLoginException(LoginResultType.PermissionDenied, pexp);
                            case PacErrorType.Not_Closed_Wrong_version:
                                throw new DMSLoginException(LoginResultType.NotClosedWrongVersion, pexp);
                            default:
                                Logging.WriteError(String.Format("Repository open failed. [{0}/{1}/{2}]", pexp.Type.ToString("g"), pexp.Id, pexp.SubMsg ?? ""), pexp);
                                throw new DMSLoginException(LoginResultType.Failed, pexp);
                        }
                    }
                    catch (Exception e) {
                        // The DMSLoginException thrown from the PacException handler does not
                        // arrive here, because a catch clause never catches exceptions thrown by a
                        // sibling catch of the same try. Only non-PAC errors become InternalError.
                        throw new DMSLoginException(LoginResultType.InternalError, e);
                    }
                    Logging.WriteInfo("Repository opened: " + Filename);
                    // Assigning through the setter publishes the PAC, hooks its events and queues
                    // the new-session notification, all while m_connectLock is still held.
                    PacFile = pf;
                }
            }
        }



        /// <summary>
        /// A false return from ChangePassword is treated like a wrong old password. PAC errors
        /// other than a wrong password or missing permission become InternalError, with the PAC
        /// error wrapped in a PACException.
        /// </summary>
        internal override void ChangePasswordInternal(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param) {
            PACFile pf = SavePac;
            if (pf == null)
                return;
            bool retVal = false;
            try {
                retVal = pf.ChangePassword(oldPassword, newPassword);
            } catch (PacException pacex) {
                switch (pacex.Type) {
                    case PacErrorType.Wrong_Password:
                        throw new DMSLoginException(LoginResultType.WrongUsernameOrPassword);
                    case PacErrorType.User_Lacks_Permission:
                        throw new DMSLoginException(LoginResultType.PermissionDenied);
                    default:
                        throw new DMSLoginException(LoginResultType.InternalError, new PACException(pacex, this));
                }
            } catch (Exception ex) {
                throw new DMSLoginException(LoginResultType.InternalError, ex);
            }
            if(!retVal) {
                throw new DMSLoginException(LoginResultType.WrongUsernameOrPassword);
            }
        }

        /// <summary>
        /// Only the job held in m_bgJob is known; any other id gets null.
        /// </summary>
        internal override Notification[] GetJobNotificationsInternal(int id) {
            if(m_bgJob != null && id == m_bgJob.Id)
                return m_bgJob.GetNotifications().ToArray();
            return null;
        }

        internal override void CancelBackgroundJobInternal(int id) {
            if(m_bgJob != null && id == m_bgJob.Id)
                m_bgJob.Cancel = true;
        }

        internal override void ResumeBackgroundJobInternal(int id, Dictionary<string, string> args) {
            if(m_bgJob != null && id == m_bgJob.Id)
                m_bgJob.Resume(args);
        }

        /// <summary>
        /// The PAC is detached under m_connectLock but disposed outside it, so Status and other
        /// users of the lock are not held up while the file closes. Filename and project are copied
        /// first so they stay readable afterwards. The finally block raises SessionLost even when
        /// nothing was open or when Dispose throws.
        /// </summary>
        internal override void DisconnectInternal(bool dropSavedCredentials) {
            try {
                PACFile savedPac = null;
                lock (m_connectLock) {
                    savedPac = PacFile;
                    PacFile = null;
                }
                if (savedPac != null) {
                    m_filename = savedPac.Filename;
                    m_project = savedPac.Project;
                    savedPac.Dispose();
                }
            } finally {
                Logging.WriteInfo("Closed repository: " + Filename);

                DoSessionLost(this, new SessionLostEventArgs(true));
            }
        }

        /// <summary>
        /// The impersonation members throw InvalidOperationException. The configuration, mail,
        /// parameter, named-lock, language and two-factor members that follow throw
        /// NotImplementedException.
        /// </summary>
        internal override string CreateImpersonalisationTokenInternal(string requesterSessionId, string applicationName, string requester, string requesterDisplayName, TimeSpan lifeTime) {
            throw new InvalidOperationException();
        }

        internal override void DropImpersonalisationTokensInternal(string[] tokens) {
            throw new InvalidOperationException();
        }

        internal override void DropApplicationImpersonalisationTokensInternal(string applicationName) {
            throw new InvalidOperationException();
        }

        internal override void ImpersonateInternal(string token, string applicationName) {
            throw new InvalidOperationException();
        }

        internal override ConfigurationPart[] GetConfigurationPartsInternal(string[] groupIds) {
            throw new NotImplementedException();
        }

        internal override void SetConfigurationPartsInternal(ConfigurationPart[] parts) {
            throw new NotImplementedException();
        }


        internal override IDictionary<string, string> GetConfigurationStringsInternal() {
            throw new NotImplementedException();
        }

        internal override void SetConfigurationStringsInternal(IDictionary<string, string> configurations) {
            throw new NotImplementedException();
        }

        internal override MailConnectionConfiguration GetMailConfigurationInternal() {
            throw new NotImplementedException();
        }

        internal override void SetMailConfigurationInternal(MailConnectionConfiguration mcc) {
            throw new NotImplementedException();
        }

        internal override void GenerateNewMailCertificateInternal(string profileName) {
            throw new NotImplementedException();
        }

        internal override void ModifyDmsParametersInternal(DmsParameters dmsParams) {
            throw new NotImplementedException();
        }

        internal override EntryLock AcquireNamedLockInternal(string name) {
            throw new NotImplementedException();
        }

        internal override void UpdateLanguagesInternal(LanguageSettings languageSettings) {
            throw new NotImplementedException();
        }

        internal override void UpdateCurrentClientLanguageInternal(string language) {
            throw new NotImplementedException();
        }

        internal override void SendSystemMailInternal(string To, string[] cc, string[] bcc, string subject, string profile, string language) {
            throw new NotImplementedException();
        }

        internal override SecondFactorInfo InitTwoFactorInternal() {
            throw new NotImplementedException();
        }

        internal override void ConfirmTwoFactorInternal(string code) {
            throw new NotImplementedException();
        }

        internal override void ResetTwoFactorInternal(string userId) {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Returns null for an empty type mask, a closed repository or a parent the PAC returns no
        /// entries for. Entries whose conversion yields null are dropped. If conversion throws, the
        /// exception is logged and the result carries Credentials but no Entries.
        /// </summary>
        internal override EntriesResult GetChildEntriesInternal(string parent, FileSystemEntryType types) {
            EntriesResult retVal = new EntriesResult();
            if (types == 0) {
                return null;
            }

            PACFile pf = PacFile;
            if (pf == null) {
                return null;
            }
            retVal.Credentials = pf.ReadOnly ? ReadOnlyCredentials : AllCredentials;
            IEnumerable<PacFSEntry> entries = pf.GetEntries(parent, types.ToPACType());
            if (entries == null) {
                return null;
            }
            try {
                retVal.Entries = entries.Select(e => e.ToDMSType(this, pf, types.ToPACType())).Where(e => e != null).ToArray();
            } catch (Exception ex) {
                Logging.WriteException(ex);
            }

            return retVal;
        }

        /// <summary>
        /// A read-only repository reports no locked entries. The result is also null for a closed
        /// file or an empty type mask.
        /// </summary>
        internal override FileSystemEntry[] GetLockedEntriesInternal(FileSystemEntryType types) {
            PACFile pf = PacFile;
            if(pf == null) {
                return null;
            }
            if(types == 0) {
                return null;
            }
            if(pf.ReadOnly) {
                return null;
            }

            IEnumerable<PacFSEntry> fSEntries = pf.GetLockedEntries(types.ToPACType());
            if(fSEntries == null) {
                return null;
            }
            return fSEntries.Select(e => e.ToDMSType(this, pf, types.ToPACType())).ToArray();
        }

        /// <summary>
        /// Ids the PAC does not know are skipped, so the result can be shorter than ids and
        /// positions do not line up.
        /// </summary>
        internal override FileSystemEntry[] GetEntriesInternal(string[] ids) {
            PACFile pf = SavePac;
            return ids.Select(id => pf.GetEntry(id)).Where(e => e != null).Select(e => e.ToDMSType(this, pf, PacFSEntryType.Any)).ToArray();
        }

        /// <summary>
        /// Renaming is a MoveEntry call with a null new parent. MoveEntryInternal passes both the
        /// target parent and the name.
        /// </summary>
        internal override void RenameEntryInternal(string id, string newName) {
            SavePac.MoveEntry(id, null, newName);
        }

        internal override void MoveEntryInternal(string id, string newName, string newParent, FileSystemEditOptions opt) {
            SavePac.MoveEntry(id, newParent, newName);
        }

        /// <summary>
        /// Works in two passes under lock(m_activeLocks). The first pass rejects items locked by
        /// someone else with Already_Locked (-1002); with noExceptions it skips them instead. The
        /// second pass increments the session count of each remaining item, sends add_session and
        /// records the id in locked. The returned EntryLock releases only those recorded ids.
        /// </summary>
        internal override EntryLock AcquireLockInternal(string[] items, bool noExceptions, bool customEntry) {
            if((items == null) || (items.Length == 0)) {
                return null;
            }

            lock(m_activeLocks) {
                List<string> locked = new List<string>();
                foreach(var id in items) {
                    var info = GetLockInfo(id);
                    try {
                        if((info != null) && ((info.Flags & LockFlags.OwnLock) == 0))
                            throw new PacException(-1002, PacErrorType.Already_Locked);
                    }
                    catch(Exception ex) {
                        if(noExceptions)
                            continue;
                        else
                            throw;
                    }
                }
                foreach(var id in items) {
                    var info = GetLockInfo(id);
                    Dictionary<string, string> param;
                    try {
                        if((info != null) && ((info.Flags & LockFlags.OwnLock) == 0))
                            continue;
                        // Counts nest. Acquiring A twice gives a count of 2; the first release
                        // lowers it to 1 silently, and the second removes A and sends
                        // drop_session.
                        if(m_activeLocks.ContainsKey(id))
                            m_activeLocks[id]++;
                        else
                            m_activeLocks[id] = 1;
                        param = LockChangeParams(id, null);
                        param["action"] = "add_session";
                        DoItemNotifications(this, new DMSItemNotificationEventArgs(new[] {
                                new DMSItemNotification(DMSItemNotification.NotificationType.ItemLockChanged, param)
                            }));
                        locked.Add(id);
                    }
                    catch(Exception ex) {
                        if(noExceptions)
                            return null;
                        else
                            throw;
                    }
                }
                // The release action takes lock(m_activeLocks) again and skips ids that
                // OnItemRemoved or DropLockInternal have already cleared.
                return new EntryLock(() => {
                    if((locked == null) || (locked.Count == 0))
                        return;
                    lock(m_activeLocks) {
                        foreach(string lid in locked) {
                            if(m_activeLocks.ContainsKey(lid)) {
                                m_activeLocks[lid]--;
                                if(m_activeLocks[lid] <= 0) {
                                    m_activeLocks.Remove(lid);
                                    Dictionary<string, string> param = LockChangeParams(lid, null);
                                    param["action"] = "drop_session";
                                    DoItemNotifications(this, new DMSItemNotificationEventArgs(new[] {
                                    new DMSItemNotification(DMSItemNotification.NotificationType.ItemLockChanged, param)
                                }));
                                }
                            }
                        }
                        return;
                    }
                }
                );
            }
        }

        /// <summary>
        /// Keeps the fields whose PerVersion flag matches verFields and orders them by ascending
        /// Position; positions 3, 1, 2 come out as 1, 2, 3. Null input returns null.
        /// </summary>
        IEnumerable<PacFolderField> ConvertFolderFields(IEnumerable<FolderField> fields, bool verFields) {
            if(fields == null) {
                return null;
            }
            var folderFields = fields.Where(fi => (((fi.Flags & FieldFlags.PerVersion) != 0) == verFields)).ToList();
            folderFields.Sort((FolderField a, FolderField b) => { return a.Position - b.Position; });
            return folderFields.Select(f => f.ToDMSType());
        }

        /// <summary>
        /// When info gives no fields or no configuration, those are taken from the parent folder,
        /// which is looked up at most once. An unknown parent throws InvalidParent (-500) when the
        /// fields are inherited.
        /// </summary>
        internal override string CreateFolderInternal(string parent, FolderInfo info, FileSystemEditOptions opt) {
            PACFile pf = SavePac;
            PacFolderField[] pff = null;
            PacStringKeyValue[] psk = null;
            PacFolderInfo folder = null;
            if (info.Fields == null) {
                if (folder == null)
                    folder = pf.GetFolder(parent);
                if (folder == null)
                    throw new DMSException(RequestResultType.InvalidParent, -500, null, this, null);
                pff = folder.Fields;
                psk = folder.Configuration;
            }
            else {
                pff = info.Fields.Select(f => f.ToDMSType()).ToArray();
            }


            if (info.Configuration == null) {
                if (folder == null)
                    folder = pf.GetFolder(parent);
                psk = folder.Configuration;
            }
            else {
                psk = info.Configuration != null ? info.Configuration.Select(kvp => (PacStringKeyValue)kvp).ToArray() : new PacStringKeyValue[0];
            }

            return pf.CreateFolder(parent, info.Name, pff, psk);
        }

        /// <summary>
        /// A closed repository yields an empty array, not null. Each folder gets its lock state
        /// from GetLockInfo, and ids whose conversion returns null are filtered out.
        /// </summary>
        internal override FolderInfo[] GetFoldersInternal(string[] ids) {
            PACFile pf = PacFile;
            if (pf == null) {
                return new FolderInfo[0];
            }
            return (ids.Select(id => {
                var fi = pf.GetFolder(id).ToDMSType(pf, GetCredentialsInternal(id));
                if (fi!=null) {
                    fi.Lock = GetLockInfo(fi.Id);
                }
                return fi;
            }).Where(entry => { return entry != null; })).ToArray();
        }

        /// <summary>
        /// Every submitted field id must already exist as a metafield. This is checked before any
        /// change is made; otherwise Unknown_MetaField (-1006) is thrown. Fields are stored sorted
        /// by Position, and a null configuration is passed on as null.
        /// </summary>
        internal override void ModifyFolderInternal(FolderInfo info, FileSystemEditOptions opt) {
            PACFile pf = SavePac;
            foreach (FolderField ff in info.Fields) {
                if (pf.GetField(ff.FieldId) == null) {
                    throw new PacException(-1006, PacErrorType.Unknown_MetaField, ff.FieldId);
                }
            }
            pf.ModifyFolder(info.Id, info.Name, 
                (from f in info.Fields orderby f.Position select f.ToDMSType()).ToArray(),
                info.Configuration==null?null:info.Configuration.Select(kvp => (PacStringKeyValue)kvp).ToArray());
        }

        /// <summary>
        /// Same shape as GetFoldersInternal: empty array when closed, lock info attached, and null
        /// conversions filtered out.
        /// </summary>
        internal override FileDataInfo[] GetFilesInternal(string[] ids, GetFilesFlag flag = GetFilesFlag.None) {
            PACFile pf = PacFile;
            if (pf == null) {
                return new FileDataInfo[0];
            }
            return
                (ids.Select(
                    id => {
                        var fi = pf.GetFile(id).ToDMSType(pf, GetCredentialsInternal(id));
                        if (fi != null) {
                            fi.Lock = GetLockInfo(fi.Id);
                        }
                        return fi;
                    }).Where(fi => fi != null)).ToArray();
        }

        /// <summary>
        /// Field data and the group and attachment links are converted to PAC types. Null field
        /// data is passed on as null.
        /// </summary>
        internal override void ModifyFileInternal(FileDataInfo info, FileSystemEditOptions opt) {
            var fd = info.FieldData!=null?(from f in info.FieldData select f.ToPACType()).ToArray():null;
            var links = info.GroupData.ToSubfileLinkArray(info.AttachmentData);
            SavePac.ModifyFile(info.Id, info.Name, fd, links);
        }

        /// <summary>
        /// Versions are matched as CKVersion values, not as strings. An unknown file or one without
        /// a version list throws NotExists (-501), and an unknown version throws -502.
        /// SingleOrDefault throws if two stored versions compare equal.
        /// </summary>
        internal override VersionInfo GetVersionInternal(string fileId, string version, bool withMetadata = false) {
            PACFile pf = PacFile;
            if (pf == null) {
                return null;
            }

            PacFileInfo fi = pf.GetFile(fileId);
            if ((fi == null) || (fi.Versions == null)) {
                throw new DMSException(RequestResultType.NotExists, -501, null, this, null);
            }

            CKVersion ver = new CKVersion(version);
            var pvi = fi.Versions.SingleOrDefault(v => new CKVersion(v.Version) == ver);
            if(pvi == null) {
                throw new DMSException(RequestResultType.NotExists, -502, null, this, null);
            }

            return pvi.ToDMSType(fileId);
        }

        internal override VersionInfo[] GetVersionsInternal(string[] parents, bool withMetadata = false) {
            PACFile pf = PacFile;
            if (pf == null) {
                return null;
            }
            if(parents == null || parents.Length == 0) {
                return null;
            }


            HashSet<string> fullIds = new HashSet<string>(parents);
            HashSet<string> fileIds = new HashSet<string>(parents.Select(id => { return (id.IndexOf('@') > 0) ? id.Substring(0, id.IndexOf('@')) : id; }));
            List<VersionInfo> retVal = new List<VersionInfo>();
            foreach(string id in fileIds) {
                var fi = pf.GetFile(id);
                if((fi != null) && (fi.Versions != null)) {
                    retVal.AddRange(from v in fi.Versions where fullIds.Contains(fi.Id) || fullIds.Contains(fi.Id+"@"+v.Version) select v.ToDMSType(fi.Id));
                }
            }
            return retVal.ToArray();
        }

        internal override void RemoveFileInternal(string id, bool ignoreDeps) {
            SavePac.RemoveFile(id, ignoreDeps);
        }

        internal override void RemoveFolderInternal(string id) {
            SavePac.RemoveFolder(id);
        }

        /// <summary>
        /// A keepDate request is rejected with NotSupported (106) before anything is written.
        /// ArchiveFileInternal applies the same rule.
        /// </summary>
        internal override void CreateVersionInternal(VersionInfo info, bool keepDate, FileSystemEditOptions opt) {
            if(keepDate) {
                throw new DMSException(RequestResultType.NotSupported, 106, null, this, null);
            }
            PacFieldData[] fd = info.FieldData != null?(from f in info.FieldData select f.ToPACType()).ToArray():null;
            var links = info.GroupData.ToSubfileLinkArray(info.AttachmentData);
            SavePac.CreateVersion(info.Id, info.Version, fd, links);
        }

        internal override void RevertToVersionInternal(string id, string version, FileSystemEditOptions opt) {
            SavePac.RevertToVersion(id, version);
        }

        internal override void ArchiveFileInternal(string id, DateTime expirationDate, bool keepDate, FileSystemEditOptions opt) {
            if (keepDate) {
                throw new DMSException(RequestResultType.NotSupported, 106, null, this, null);
            }
            SavePac.ArchiveFile(id, expirationDate);
        }

        internal override string CreateLinkInternal(string parent, string source, string name) {
            return SavePac.CreateLink(parent, source, name);
        }

        internal override void RemoveLinkInternal(string id) {
            SavePac.RemoveLink(id);
        }

        internal override void AddFavoriteInternal(string id) {
            SavePac.AddFavorite(id);
        }

        internal override void RemoveFavoriteInternal(string id) {
            SavePac.RemoveFavorite(id);
        }

        internal override void EnableFavoriteChangeNotificationsInternal(string id) {
            throw new NotImplementedException();
        }

        internal override void DisableFavoriteChangeNotificationsInternal(string id) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A query without an id gets a fresh GUID string, which is returned as the saved query's
        /// id.
        /// </summary>
        internal override string AddQueryInternal(QueryEntry query) {
            if(query == null) {
                throw new ArgumentNullException("query");
            }
            PacSavedQuery psq = query.ToPACType();
            if(String.IsNullOrEmpty(psq.QueryID)) {
                psq.QueryID = Guid.NewGuid().ToString();
            }
            SavePac.SaveQuery(psq);
            return psq.QueryID;
        }

        internal override void RemoveQueryInternal(string id) {
            SavePac.RemoveQuery(id);
        }

        /// <summary>
        /// A null id returns all saved queries; otherwise only those whose QueryID equals id.
        /// </summary>
        internal override QueryEntry[] GetQueriesInternal(string id = null) {
            PACFile pf = PacFile;
            if(pf == null) {
                return null;
            }
            if(id == null) {
                return pf.GetSavedQueries().Select(pq => pq.ToDMSType()).ToArray();
            }
            return pf.GetSavedQueries().Where(pq => pq.QueryID == id).Select(pq => pq.ToDMSType()).ToArray();
        }

        internal override FileSystemEntry[] GetFavoritesInternal(FileSystemEntryType types) {
            PACFile pf = PacFile;
            if (pf == null) {
                return null;
            }

            return pf.GetFavorites(types.ToPACType()).Select(fse => 
                fse.ToDMSType(this, pf, PacFSEntryType.Any)).ToArray();
        }

        internal override string[] GetUserNotificationFavoritesInternal() {
            throw new NotImplementedException();
        }

        internal override FileSystemEntry[] GetRecentEditsInternal() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Starting a copy sets Cancel on any job still running before m_bgJob is replaced, so only
        /// the newest job is tracked. The returned id is what the job-control methods compare
        /// against. DeleteEntriesInternal follows the same pattern.
        /// </summary>
        internal override int CopyEntriesInternal(IProgressStatus progress, string[] ids, string destination, FileSystemEditOptions opt) {
            IsOpen(true);

            if((m_bgJob != null) && m_bgJob.IsAlive) {
                m_bgJob.Cancel = true;
            }
            m_bgJob = PACBgJobs.DoCopy(progress, this, ids, destination);
            return m_bgJob.Id;
        }

        internal override int DeleteEntriesInternal(string[] ids) {
            IsOpen(true);

            if((m_bgJob != null) && m_bgJob.IsAlive) {
                m_bgJob.Cancel = true;
            }
            m_bgJob = PACBgJobs.DoDelete(this, ids);
            return m_bgJob.Id;
        }

        internal override int DestroyEntriesInternal(string[] ids, bool ignoreDependencies, string comment) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// All items are checked before any lock is taken. An item locked by another user, or
        /// already permanently locked by us, fails the whole call with Already_Permanent_Locked
        /// (-1000). An item that carries only our session lock can still be locked permanently.
        /// </summary>
        internal override void AcquirePermanentLockInternal(string groupId, string[] items, string machineId, DateTime? expire) {
            foreach(var id in items) {
                var info = GetLockInfo(id);
                if(info != null) {
                    if(((info.Flags & LockFlags.OwnLock) == 0) || ((info.Flags & LockFlags.PermanentLock) != 0))
                        throw new PacException(-1000, PacErrorType.Already_Permanent_Locked);
                }
            }
            foreach(var id in items) {
                SavePac.AcquireLock(id, machineId);
            }
        }

        /// <summary>
        /// Every item must carry our own permanent lock; otherwise the call returns false or throws
        /// (-1001) before anything is released. If a release fails partway, the items released
        /// before it stay released.
        /// </summary>
        internal override bool ReleasePermanentLockInternal(string groupId, string[] items, bool noExceptions) {
            foreach(var id in items) {
                var info = GetLockInfo(id);
                if(info == null || ((info.Flags & LockFlags.OwnLock) == 0) || ((info.Flags & LockFlags.PermanentLock) == 0)) {
                    if(noExceptions)
                        return false;
                    else
                        throw new PacException(-1001, PacErrorType.Already_Permanent_Locked);
                }
            }
            try {
                foreach(var id in items) {
                    SavePac.ReleaseLock(id, false);
                }
            }
            catch (Exception ex) {
                if(noExceptions)
                    return false;
                else
                    throw;
            }
            return true;
        }

        /// <summary>
        /// Unlike the release path, this releases any permanent lock on an item through
        /// ReleaseLock(id, true). It also clears the item's whole session count at once, whatever
        /// its value, and sends drop_session. Items with no lock at all are skipped.
        /// </summary>
        internal override void DropLockInternal(string groupId, string[] items) {
            foreach(var id in items) {
                var info = GetLockInfo(id);
                if(info == null)
                    continue;
                PACFile pf = PacFile;
                if(pf != null) {
                    if((info.Flags & LockFlags.PermanentLock) != 0) {
                        pf.ReleaseLock(id, true);
                    }
                }
                lock(m_activeLocks) {
                    if(m_activeLocks.ContainsKey(id)) {
                        m_activeLocks.Remove(id);
                        Dictionary<string, string> param = LockChangeParams(id, null);
                        param["action"] = "drop_session";
                        DoItemNotifications(this, new DMSItemNotificationEventArgs(new[] {
                                new DMSItemNotification(DMSItemNotification.NotificationType.ItemLockChanged, param)
                            }));
                    }
                }
            }
            return;
        }

        internal override PathResult ResolvePathInternal(string path) {
            return null;
        }

        /// <summary>
        /// The hash computed during extraction must equal the expected hash. A mismatch throws
        /// DataCorrupted (100), but only after the data has already been written to stream.
        /// </summary>
        internal override void DownloadToStreamInternal(IProgressStatus progress, string fileId, string version, Stream stream, byte[] hash, bool reloadHash) {
            byte[] retHash;
            SavePac.ExtractToStream(progress, fileId, version, stream, out retHash);
            if(!UtilityFunctions.HashsEqual(retHash, hash)) {
                throw new DMSException(RequestResultType.DataCorrupted, 100, null, this, null);
            }
        }

        /// <summary>
        /// Metadata is converted to PAC field data; a null metadata array is passed on as null.
        /// </summary>
        internal override string CreateFileInternal(IProgressStatus progress, string parentId, string name, Stream stream,
            FieldData[] metadata, FileSystemEditOptions opt = FileSystemEditOptions.None, FileImportDates importDates = null) {
            var keys = metadata == null ? null : (from f in metadata select f.ToPACType()).ToArray();
            return SavePac.CreateFile(progress, parentId, name, stream, keys);
        }

        internal override void UpdateFileInternal(IProgressStatus progress, string fileId, Stream stream, FileSystemEditOptions opt = FileSystemEditOptions.None) {
            SavePac.UpdateFile(progress, fileId, stream);
        }

        public override string WarnTextDiskQuota {
            get {
                return null;
            }
        }

        internal override int DMSXImportInternal(string parent, Stream stream, string password) {
            return -1;
        }

        internal override string ParseDMSXImportResultInternal(int type, int code, string message) {
            return message;
        }

        /// <summary>
        /// A first pass sums the expected sizes so progress can be split across files. Without a
        /// version it uses the file's size; with one it uses the size of the stored version whose
        /// string equals the requested version's three-part form. Files whose lookup throws count
        /// as 0. Example: sizes 100 and 300 give a total of 400, so the first file reports progress
        /// 0 to 25 and the second 25 to 100.
        /// </summary>
        internal override void MultiFileDownloadInternal(IProgressStatus progress, MultiDownloadElement[] ids, MultiFileDownloadDelegate fileDownload, Func<bool> cancel) {
            ManualResetEvent ev = new ManualResetEvent(false);

            Dictionary<MultiDownloadElement, long> sizes = new Dictionary<MultiDownloadElement, long>();
            
            foreach (var id in ids) {
                if (cancel != null && cancel()) {
                    return;
                }
                try {
                    PacFileInfo info = SavePac.GetFile(id.FileId);
                    if (String.IsNullOrEmpty(id.Version)) {
                        sizes[id] = info.Size;
                    }
                    else {
                    CKVersion ver = new CKVersion(id.Version);
                    string sver = ver.ToString(3);
                    var pvi = info.Versions.FirstOrDefault(v=>v.Version == sver);
                    if(pvi != null) {
                            sizes[id] = pvi.Size;
                        }
                    }
                } catch { }
            }
            long total = (from s in sizes.Values select s).Sum();
            long extracted = 0;
            foreach (var id in ids) {
                if (cancel != null && cancel()) {
                    return;
                }
                // For each file, extraction runs on a pool thread and writes into a 512 KB pipe,
                // while fileDownload reads from it on the caller's thread. ev is reset before the
                // worker is queued. After fileDownload returns, the caller waits up to 0.5 s for
                // the worker before it checks subex.
                PipeStream pipe = new PipeStream(0x80000/*512K*/);
                Exception subex = null;
                WaitCallback cb = o => {
                    try {
                        long size;
                        sizes.TryGetValue(id, out size);
                        byte[] retHash;
                        using (var subprog = progress.GetProgressRange(extracted * 100.0 / total, ((extracted + size) * 100.0 / total))) {
                            SavePac.ExtractToStream(subprog, id.FileId, id.Version, pipe, out retHash);
                        }

                        extracted += size;
                        // The hash is checked only after all data has been streamed, so a mismatch
                        // surfaces after fileDownload has already consumed the file.
                        if (!UtilityFunctions.HashsEqual(id.Hash, retHash)) {
                            throw new DMSException(RequestResultType.DataCorrupted, 101, null, this, null);
                        }
                    }
                    catch (EndOfStreamException) {
                    }
                    catch (Exception ex) {
                        subex = ex;
                    }
                    // These two steps follow all the catch blocks, so the reader is released even
                    // when extraction failed.
                    ev.Set();
                    pipe.Close();
                };
                ev.Reset();
                ThreadPool.QueueUserWorkItem(cb);
                fileDownload(id, pipe);
                ev.WaitOne(500/*0.5 sec*/);
                // Worker errors are rethrown on the caller's thread: transformed when
                // ExceptionHandling asks for it, otherwise wrapped in a ContainerException.
                if (subex != null) {
                    if (ExceptionHandling.NeedsExceptionTransform(subex)) {
                        throw ExceptionHandling.TransformException(subex);
                    }
                    else {
                        throw new ContainerException(subex);
                    }
                }
            }
        }

        internal override void OcrFileInternal(string id)
        {
        }

        internal override BackgroundTask<ScanImportResult> ScanImportInternal(Stream stream, string scanRef)
        {
            return null;
        }

        internal override string CreateFieldInternal(string parentId, MetaField field) {
            return SavePac.CreateField(parentId, field.Name, field.Type, field.Config);
        }

        /// <summary>
        /// All or nothing. If any id does not resolve to a field, the method returns null; three
        /// ids with one unknown give null, not two fields.
        /// </summary>
        internal override MetaField[] GetFieldDataInternal( string[] ids) {
            PACFile pf = SavePac;
            MetaField[] retVal = ids.Select(id => pf.GetField(id)).Where(f=>f!=null).Select(f=>f.ToDMSType(pf)).ToArray();
            if (retVal.Length != ids.Length)
                return null;
            return retVal;
        }

        internal override string CreateFieldGroupInternal(string parentId, string name) {
            return SavePac.CreateFieldGroup(parentId, name);
        }

        /// <summary>
        /// PAC errors are rewrapped as a PACException carrying this connection. The neighbouring
        /// field and field-group methods let PAC exceptions pass through unchanged.
        /// </summary>
        internal override void RemoveFieldInternal(string id) {
            try {
                SavePac.RemoveField(id);
            } catch (PacException pacex) {
                throw new PACException(pacex, this);
            }

        }

        internal override void RemoveFieldGroupInternal(string id) {
            SavePac.RemoveFieldGroup(id);
        }

        internal override void UpdateFieldDataInternal(MetaField field) {
            SavePac.ModifyField(field.Id, field.Name, field.Type, field.Config);
        }

        /// <summary>
        /// Every folder that uses the field gets the same credentials and lock info as in
        /// GetFoldersInternal.
        /// </summary>
        internal override FolderInfo[] GetFoldersWithFieldInternal(string fieldId) {
            PACFile pf = SavePac;
            return pf.FoldersWithField(fieldId).Select(f=>
            {
                var fi = f.ToDMSType(pf, GetCredentialsInternal(f.Id));
                if (fi != null) {
                    fi.Lock = GetLockInfo(fi.Id);
                }
                return fi;
            }).ToArray();
        }

        /// <summary>
        /// The query is parsed into candidate VersionLists. A parsed expression goes through
        /// SearchHelper, which calls back into PerformCommonSearch; an unparsable query lists every
        /// file. Each file then passes the inpath filter and the version selection. Being an
        /// iterator, the method does nothing until enumerated, so null options throw Empty_String
        /// (-1000) only at that point.
        /// </summary>
        internal override IEnumerable<SearchFileResult> PerformSearchInternal(string query, Dictionary<string, string> options) {
            if (options == null) {
                throw new PacException(-1000, PacErrorType.Empty_String);
            }
            SearchExpression exp = null;

            //parse Query as expression
            exp = SearchExpression.Parse(query);
            if (exp != null)
                Logging.WriteDebug("Performing Query: {0} (Original Query: {1})", exp.ToString(), query);

            Dictionary<Guid, FileYea> fileDict = new Dictionary<Guid, FileYea>();
            IEnumerable<VersionList> files;
            if (exp != null)
                files = SearchHelper.PerformExpressionSearch(exp, PerformCommonSearch);
            else
                files = this.PerformCommonSearch(null, null, SearchExpression.Operator.EQU, null);
            
            string inPath = null;
            if (options.ContainsKey("inpath"))
                inPath = options["inpath"];
            // The case-insensitive lookup overrides the exact one. When no key matches,
            // FirstOrDefault yields a default pair whose Value is null, so inPath becomes null and
            // no path filter applies.
            KeyValuePair<string, string>? res = options.FirstOrDefault(opt => opt.Key.ToLower().Equals("inpath"));
            if (res.HasValue)
            {
                inPath = res.Value.Value;
            }
            bool latestVersionOnly = false;
            // latestversiononly is read the same way: absent or null leaves it false, and any
            // other value goes through ToBool.
            res = options.FirstOrDefault(opt => opt.Key.ToLower().Equals("latestversiononly"));
            if (res.HasValue)
            {
                if (res.Value.Value != null)
                    latestVersionOnly = res.Value.Value.ToBool();
            }

            int cnt = 0;
            foreach (VersionList tmpFile in files) {
                FileDataInfo fdi;
                PacFileInfo pfi;
                List<SearchFileVersionResult> svres;
                // fileDict converts each file only once, even if it shows up in several
                // VersionLists. GUIDs the PAC no longer knows are skipped.
                if (!fileDict.ContainsKey(tmpFile.Guid))
                {
                    var pf = m_pac.GetFile(tmpFile.Guid.ToString());
                    if (pf == null) {
                        continue;
                    }
                    fileDict[tmpFile.Guid] = new FileYea(pf.ToDMSType(m_pac, GetCredentialsInternal(pf.Id)),pf);
                }
                
                fdi = fileDict[tmpFile.Guid].Item1;
                pfi = fileDict[tmpFile.Guid].Item2;

                // The path filter is a case-insensitive prefix test, so an inpath of /a also
                // matches /ab.
                if (!String.IsNullOrEmpty(inPath) && !fdi.Path.StartsWith(inPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // ver is the file's current version when the file sits on its last version, and
                // Zero otherwise.
                var ver = fdi.OnLastVersion ? new CKVersion(fdi.MaxVersion) : CKVersion.Zero;
                
                svres = new List<SearchFileVersionResult>();

                foreach (var proVersion in tmpFile.GetVersions()) {
                    SearchFileVersionResult svi = new SearchFileVersionResult();
                    svi.Version = null;
                    // These hits stand for the file's current state: a Zero version, the current
                    // version of a file on its last version, or MaxVersion (a hit that came
                    // without a version) for a file that is not. A version record is attached only
                    // when ver is non-zero. A Zero hit is dropped when tmpFile marks ver as
                    // negative.
                    if (proVersion.IsZero || (proVersion == ver && fdi.OnLastVersion) || (proVersion == ObjectAddr.MaxVersion && !fdi.OnLastVersion)) {
                        if (proVersion.IsZero && (tmpFile.IsNegVersion(ver))) {
                            continue;
                        }
                        if (!ver.IsZero) {
                            var vi = pfi.Versions.FirstOrDefault(pv => ver == new CKVersion(pv.Version));
                            if (vi == null) {
                                continue;
                            }
                            svi.Version = vi.ToDMSType(pfi.Id);
                        }
                    }
                    else {
                        // Any other hit is a historical version. It is skipped with
                        // latestversiononly or when it is MaxVersion, and kept only if the file
                        // still has a stored version equal to it.
                        if (latestVersionOnly || proVersion == ObjectAddr.MaxVersion) {
                            continue;
                        }
                        var pv = pfi.Versions.FirstOrDefault(pvi1 => proVersion == new CKVersion(pvi1.Version));
                        if (pv == null) {
                            continue;
                        }
                        svi.Version = pv.ToDMSType(pfi.Id);
                    }
                    svres.Add(svi);
                }
                // A file yields a result only if at least one version survived. Once
                // MaxSearchResults results are out, the next match produces a single null and
                // enumeration ends.
                if (svres.Count > 0) {
                    if (cnt >= MaxSearchResults) {
                        yield return null;
                        yield break;
                    }
                    yield return new SearchFileResult() {
                        File = fdi,
                        Versions = svres.ToArray()
                    };
                    cnt++;
                }
            }
        }

        /// <summary>
        /// Used as the callback for SearchHelper and for the path without an expression. With keys
        /// null, every file is listed at version Zero. Otherwise field matches come from the PAC
        /// search with the operator passed as text. When fieldID is null or the fixed id below,
        /// filename matches are merged in at version Zero.
        /// </summary>
        private IEnumerable<VersionList> PerformCommonSearch(List<string> keys, string fieldID, SearchExpression.Operator op, object[] param) {
            IEnumerable<VersionList> files;
            //perform search
            if (keys == null) {
                files = ObjectAddressesToVersionList(from f in m_pac.GetAllFiles() select new ObjectAddr(f.Id));
            }
            else {
                files = ObjectAddressesToVersionList(from kvp in m_pac.PerformSearch(fieldID, keys, SearchExpression.OperatorToString(op)) select new ObjectAddr(kvp.FileGUID, kvp.Version));
                if (fieldID == null || fieldID == "00000000-0000-4000-a000-100000000009") {
                    files = VersionList.MergeResults(files, ObjectAddressesToVersionList(from v in m_pac.PerformFilenameSearch(keys) select new ObjectAddr(v, CKVersion.Zero)));
                }
            }
            return files;
        }

        /// <summary>
        /// Helper Structure to Sort Search-Results. Takes the Parameters Given from PerformSearch and provides a List of results sorted by GUID and Version
        /// </summary>
        private struct ObjectAddr : IComparable{
            public Guid Guid;
            public CKVersion Version;
            /// <summary>
            /// Version given to a hit that came without one. The search loop treats it as the
            /// current state of a file that is not on its last version, and skips it otherwise.
            /// </summary>
            public static readonly CKVersion MaxVersion = new CKVersion(uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue);

            /// <summary>
            /// A null version becomes MaxVersion, while the single-argument constructors use Zero.
            /// The search filter handles those two values differently.
            /// </summary>
            public ObjectAddr(Guid guid, CKVersion version) {
                this.Guid = guid;
                if (version == null) {
                    this.Version = MaxVersion;
                }
                else {
                    this.Version = version;
                }
            }

            public ObjectAddr(string guid, string version) {
                this.Guid = new Guid(guid);
                if (version == null) {
                    this.Version = MaxVersion;
                }
                else {
                    this.Version = new CKVersion(version);
                }
            }

            public ObjectAddr(string guid, CKVersion version) {
                this.Guid = new Guid(guid);
                if (version == null) {
                    this.Version = MaxVersion;
                }
                else {
                    this.Version = version;
                }
            }

            public ObjectAddr(Guid guid) {
                this.Guid = guid;
                this.Version = CKVersion.Zero;
            }

            public ObjectAddr(string guid) {
                this.Guid = new Guid(guid);
                this.Version = CKVersion.Zero;
            }

            /// <summary>
            /// Combines the GUID hash with the version hash when a version is set, matching Equals,
            /// which compares both.
            /// </summary>
            public override int GetHashCode()
            {
                int retVal = 0;
                retVal = Guid.GetHashCode();
                if (this.Version != null)
                    retVal ^= this.Version.GetHashCode();
                return retVal;
            }
            public override bool Equals(object ob)
            {
                if (ob is ObjectAddr)
                {
                    ObjectAddr oa = (ObjectAddr) ob;
                    return this.Guid == oa.Guid && this.Version == oa.Version;
                }
                return false;
            }

            /// <summary>
            /// Orders by GUID first, then by version, with a null version sorting before any
            /// non-null one. Arguments that are not an ObjectAddr throw ArgumentException.
            /// </summary>
            public int CompareTo(Object obj) {
                if (obj is ObjectAddr) {
                    ObjectAddr oa = (ObjectAddr)obj;
                    int retVal = 0;
                    retVal = Guid.CompareTo(oa.Guid);
                    if (retVal != 0)
                        return retVal;
                    if (this.Version == null && oa.Version == null)
                        return 0;
                    if (this.Version == null) {
                        retVal = -1;
                    }
                    else if (oa.Version == null) {
                        retVal = 1;
                    }else{
                        retVal = this.Version.CompareTo(oa.Version);
                    }
                    return retVal;
                }
                else {
                    throw new ArgumentException("object is not an ObjectAddr");
                }
            }
            /// <summary>
            /// The version is appended in three-part form only when it is set and non-zero, so an
            /// address for the whole file prints as the bare GUID.
            /// </summary>
            public override string ToString() {
                string retVal = Guid.ToString();
                if (this.Version != null && !this.Version.IsZero)
                    retVal = retVal + " " + this.Version.ToString(3);
            return retVal;
        }

            /// <summary>
            /// Accepts exactly 36 characters (GUID only, version Zero) or 52 characters (GUID, one
            /// separator character that is not checked, then a 15-character version). Returns false
            /// for any other length or an unparsable GUID; errors from CKVersion parsing propagate
            /// to the caller.
            /// </summary>
            public static bool TryParse(string str, out ObjectAddr addr)
            {
                addr = new ObjectAddr();
                if (String.IsNullOrEmpty(str))
                    return false;
                if (str.Length != (36) && str.Length != (52))
                    return false;
                try{
                    addr.Guid = new Guid(str.Substring(0, 36));
                }catch{
                    return false;
                }
                if (str.Length == (52)){
                    addr.Version = new CKVersion(str.Substring(37));
                }else{
                    addr.Version = CKVersion.Zero;
                }

                return true;
            }
        }

        /// <summary>
        /// Groups addresses into one VersionList per GUID, ordered by GUID through the
        /// SortedDictionary. A Zero version only makes sure the file has an entry; other versions
        /// are added with AddPosVersion.
        /// </summary>
        private static IEnumerable<VersionList> ObjectAddressesToVersionList(IEnumerable<ObjectAddr> addresses) {
            SortedDictionary<Guid, VersionList> dict = new SortedDictionary<Guid, VersionList>();
            foreach (ObjectAddr oa in addresses) {
                if (!dict.ContainsKey(oa.Guid)) {
                    dict.Add(oa.Guid, new VersionList(oa.Guid));
                }
                if (oa.Version != CKVersion.Zero) {
                    dict[oa.Guid].AddPosVersion(oa.Version);
                }
            }
            return dict.Values;
        }

        /// <summary>
        /// The user-management members return null from their create and list methods; the other
        /// members do nothing.
        /// </summary>
        internal override string CreateGroupInternal(UserManagementGroup group)
        {
            return null;
        }

        internal override string CreateUserInternal(UserManagementUser user)
        {
            return null;
        }

        internal override void CreatePasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy)
        {
        }

        internal override void DeleteGroupInternal(string groupID)
        {
        }

        internal override void DeleteUserInternal(string userID)
        {
        }

        internal override void DeletePasswordPolicyInternal(string pwdPolicyName)
        {
        }

        internal override void ModifyGroupInternal(UserManagementGroup group)
        {
        }

        internal override void ModifyUserInternal(UserManagementUser user)
        {
        }

        internal override void ModifyPasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy)
        {
        }

        internal override void UnlockUserInternal(string userID)
        {
        }

        internal override UserManagementGroup[] GetAllGroupsInternal()
        {
            return null;
        }

        internal override UserManagementPasswordPolicy[] GetAllPasswordPoliciesInternal()
        {
            return null;
        }

        internal override UserManagementUser[] GetAllUserInternal()
        {
            return null;
        }
    }
}
