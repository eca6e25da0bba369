/*
 * Presents one server connection as a root tree item. It listens to connection events to refresh
 * its status icon and password-info flag and to drop its cached children. Child items are fetched
 * from the connection and combined with checkout, favorites, recent-edits and plugin root items
 * into one shared cache. That cache is handed out through wrappers that count references, and it
 * is disposed when the last wrapper is released. Credentials load in the background on first
 * access and pause for 30 seconds after a failure; they decide CanAddFiles, which controls whether
 * a save action is offered. Shared state is guarded by locking on the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using DevExpress.Mvvm;

using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;

using TorroNix.Collections;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// Built with an empty string as the second base argument; m_parentItemIds likewise holds just
    /// the empty string.
    /// </summary>
    class ServerItem : BaseItem, ICredentialItem, IActionItem
    {
        /// <summary>
        /// Holds the child collection shared by every caller of GetChildItems; RefCount counts the
        /// wrappers handed out and not yet released.
        /// </summary>
        private sealed class CacheItems
        {
            public CompositeBaseItemCollection Items { get; set; }
            public ObservableCollection<BaseItem> FavsCheckouts { get; set; }
            /// <summary>
            /// A plain field, changed only under lock(this) in GetChildItems and ReleaseItems.
            /// </summary>
            public int RefCount;
        }

        /// <summary>
        /// Null means the children must be rebuilt. It is cleared by a cache drop, a new session, a
        /// lost session, or the release of the last reference.
        /// </summary>
        private CacheItems m_items;

        /// <summary>
        /// The event handlers only move this between null and true, so a false value set through
        /// the property is left alone by them.
        /// </summary>
        private bool? m_showPasswortInfo;
        private HashSet<Credential> m_credentials;

        /// <summary>
        /// Time of the last failed background fetch. After a cancelled fetch it holds
        /// DateTime.MinValue, so the 30-second pause has already passed and the next access
        /// retries.
        /// </summary>
        private DateTime? m_fetchFailed = null;
        /// <summary>
        /// The running fetch, kept so that a second fetch is not started while one is in flight.
        /// </summary>
        private Task<Credential[]> m_fetchActive = null;
        private List<IExtAction> m_actions;

        private readonly HashSet<string> m_parentItemIds = new HashSet<string>(new string[] { "" });
        public ServerItem(SystemConnection conn)
            : base(conn, "")
        {
            this.IconName = GetColoredIcon();
            // With one container and no children, HasChildren reports children in ContentView and
            // ContentViewStructure whenever connected, before anything has been loaded.
            this.NumContainers = 1;
            this.NumChildren = 0;

            conn.NewSession += this.NewSession;
            conn.SessionLost += this.SessionLost;
            conn.ConnectionStatusChanged += this.ConnectionStatusChanged;
            conn.CachesDropped += this.Conn_CachesDropped;
            conn.ServerConfigurationChanged += this.ServerConfigurationChanged;
            Connection.PropertyChanged += ConnectionPropertyChanged;
        }

        /// <summary>
        /// Forwards only ServerName changes, so labels bound to the server name refresh.
        /// </summary>
        private void ConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Connection.ServerName))
            {
                OnPropertiesChanged(nameof(Connection.ServerName));
            }
        }

        /// <summary>
        /// Shows password info once the encrypt-password permission is present and the flag is
        /// unset, and hides it again when the permission is gone.
        /// </summary>
        private void ServerConfigurationChanged(object sender, EventArgs e)
        {
            // check password change
            if (Helper.HasPermission(Connection.Configuration, ConnectionConfiguration.PERM_BASE_SYSTEM_ENCRYPTPASSWRD))
            {
                if (ShowPasswordInfo == null)
                {
                    ShowPasswordInfo = true;
                }
            }
            else
            {
                if (ShowPasswordInfo == true)
                {
                    ShowPasswordInfo = null;
                }
            }
        }

        private void Conn_CachesDropped(object sender, EventArgs e)
        {
            // Uses the same lock as GetChildItems and ReleaseItems; wrappers already handed out
            // keep their own CacheItems reference and stay usable until released.
            lock (this)
            {
                m_items = null;
            }
        }


        private void NewSession(object sender, EventArgs e)
        {
            UpdateStatus();
            lock (this)
            {
                m_items = null;
            }
            if (Helper.HasPermission(Connection.Configuration, ConnectionConfiguration.PERM_BASE_SYSTEM_ENCRYPTPASSWRD))
            {
                if (ShowPasswordInfo == null)
                {
                    ShowPasswordInfo = true;
                }
            }
            else
            {
                if (ShowPasswordInfo == true)
                {
                    ShowPasswordInfo = null;
                }
            }
            // Raised after the cache is cleared so that the next GetChildItems call builds a fresh
            // cache for the new session.
            this.OnStructureChanged();
        }

        private void ConnectionStatusChanged(object sender, EventArgs e)
        {
            UpdateStatus();
        }


        public bool? ShowPasswordInfo
        {
            get => m_showPasswortInfo;
            set
            {
                m_showPasswortInfo = value;
                this.OnPropertiesChanged(nameof(ShowPasswordInfo));
            }
        }


        private void UpdateStatus()
        {
            UpdateIcon();
            // After a failed connect only the icon changes; the ServerName notification is
            // skipped.
            if (!Connection.Connected && Connection.LastConnectFailed)
            {
                // Error
                return;
            }
            this.OnPropertiesChanged(nameof(Connection.ServerName));
        }

        private void UpdateIcon()
        {
            this.IconName = GetColoredIcon();
            this.OnPropertiesChanged(nameof(BaseItem.IconName));
        }

        /// <summary>
        /// Appends a status overlay to the base icon path. For example, CONNECTED with the default
        /// base gives
        /// "/MelnoTecMDV;component/images/logo_app_melvevo.svg;component/images/overlay/st_green.svg".
        /// </summary>
        private string GetColoredIcon()
        {
            string icon = GetBaseIcon();

            icon += ";component/images/overlay/";

            switch (Connection.Status)
            {
            case ConnectionStatus.CONNECTED:
                icon += "st_green.svg";
                break;
            case ConnectionStatus.NOT_CONNECTED:
                if (Connection.LastConnectFailed)
                {
                    // Error
                    icon += "st_failed.svg";
                }
                else
                {
                    // After start/creation
                    icon += "st_red.svg";
                }
                break;
            // Connecting shows the same overlay as a failed connect.
            case ConnectionStatus.CONNECTING:
                icon += "st_failed.svg";
                break;
            case ConnectionStatus.RECONNECTING:
                icon += "st_process.svg";
                break;
            case ConnectionStatus.REINITIALIZING:
                icon += "st_update.svg";
                break;
            default:
                icon += "st_red.svg";
                break;
            }

            return icon;
        }

        /// <summary>
        /// Subclasses may return another base path; the overlay part is still appended by
        /// GetColoredIcon.
        /// </summary>
        protected virtual string GetBaseIcon()
        {
            return "/MelnoTecMDV;component/images/logo_app_melvevo.svg";
        }

        private void SessionLost(object sender, SessionLostEventArgs e)
        {
            UpdateStatus();
            lock (this)
            {
                m_items = null;
            }
            // Unlike the new-session handler, this does not check the permission; it only hides
            // the info if it was shown.
            if (ShowPasswordInfo == true)
            {
                ShowPasswordInfo = null;
            }
            this.OnStructureChanged();
        }

        public override string Name => Connection.Name;


        public override void SetName(IParentWindow pwin, string value)
        {
            // Any exception from the Name setter is discarded, and the method returns normally.
            try
            {
                Connection.Name = value;
            }
            catch (Exception)
            {
            }
        }

        #region IEquatable
        /// <summary>
        /// Hashing and equality both rest on Connection.Id, so items that compare equal also hash
        /// equally.
        /// </summary>
        public override int GetHashCode()
        {
            return Connection.Id.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // An object of a different runtime type, including a subclass of this type, is
            // compared by the base rule.
            if (obj.GetType() != this.GetType())
            {
                return base.Equals(obj);
            }
            if (!(obj is ServerItem srv))
            {
                return base.Equals(obj);
            }
            // Connections of different types are never equal, even with the same Id.
            if (srv.Connection.GetType() != Connection.GetType())
            {
                return false;
            }
            return srv.Connection.Id == Connection.Id;
        }
        #endregion IEquatable

        #region ICredentialItem
        public HashSet<Credential> Credentials
        {
            get
            {
                try
                {
                    // Starts a background load on first access or after a failure and returns what
                    // is held now. The first call therefore usually gets an empty set, and later
                    // reads see the loaded set after the property notification.
                    if (m_credentials == null || m_fetchFailed != null)
                    {
                        LoadCredentialsAsync();
                    }
                    // Never returns null; a missing set or an exception both give a new empty set.
                    return m_credentials ?? new HashSet<Credential>();
                }
                catch (Exception ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);
                    return new HashSet<Credential>();
                }
            }
        }

        public HashSet<Credential> ParentCredentials => Credentials;


        public void SetCredentials(IEnumerable<Credential> creds)
        {
            MergeCredentialsSafe(creds);
        }

        /// <summary>
        /// Reuses the existing set by clearing and refilling it, so callers holding the returned
        /// set see the new contents. Null input counts as empty.
        /// </summary>
        private HashSet<Credential> MergeCredentialsSafe(IEnumerable<Credential> creds)
        {
            var safe = creds ?? Enumerable.Empty<Credential>();

            var set = m_credentials;
            if (set == null)
            {
                set = m_credentials = new HashSet<Credential>(safe);
            }
            else
            {
                set.Clear();
                set.UnionWith(safe);
            }

            return set;
        }


        /// <summary>
        /// Synchronous fetch. On success it clears the failure mark and notifies; on an exception
        /// it records the failure time and leaves the credentials unchanged.
        /// </summary>
        private void LoadCredentials()
        {
            try
            {
                lock (this)
                {
                    SetCredentials(Connection.GetCredentials(Id));
                    m_fetchFailed = null;
                }
                OnPropertiesChanged();
            }
            catch (Exception)
            {
                m_fetchFailed = DateTime.Now;
            }
        }

        private void LoadCredentialsAsync()
        {
            Task<Credential[]> query = null;
            lock (this)
            {
                // Only one fetch runs at a time; a caller arriving during a fetch returns without
                // changing anything.
                if (m_fetchActive?.IsCompleted == false)
                {
                    return;
                }
                if (m_fetchFailed != null)
                {
                    // Example: with a failure at time t, an access at t+20 s empties the set and
                    // returns, while an access at t+31 s starts a new fetch.
                    if ((DateTime.Now - m_fetchFailed.Value).TotalSeconds < 30)
                    {
                        SetCredentials(Array.Empty<Credential>());
                        return;
                    }
                }

                // The task is stored under the lock, so concurrent callers see it as running and
                // return early.
                query = m_fetchActive = Task.Run(() =>
                {
                    return Connection.GetCredentials(Id);
                });
            }

            // The continuation runs whatever the outcome; it stores either the result or an empty
            // set.
            query.ContinueWith((t) =>
            {
                lock (this)
                {
                    if (t.IsCompleted && !t.IsFaulted && !t.IsCanceled)
                    {
                        SetCredentials(t.Result);
                        m_fetchFailed = null;
                    }
                    else
                    {
                        SetCredentials(Array.Empty<Credential>());
                        // A fault starts the 30-second pause; a cancellation stores MinValue, so
                        // the next access retries at once.
                        m_fetchFailed = !t.IsCanceled ? DateTime.Now : DateTime.MinValue;
                    }
                    // Clearing this lets the next access start another fetch.
                    m_fetchActive = null;
                }
                // Called outside the lock, so handlers that read Credentials do not run while the
                // lock is held.
                OnPropertiesChanged();
            });
        }
        #endregion ICredentialItem

        #region IParentItem
        public HashSet<string> ParentItemIds => m_parentItemIds;

        public void UpdateCredentials()
        {
            // The next Credentials read finds null and starts a new fetch; until it completes,
            // reads return an empty set.
            m_credentials = null;
        }
        #endregion IParentItem


        /// <summary>
        /// Disconnected and ContentViewStructure give an empty list, and ActionStructure fetches
        /// folders only without caching. Every other mode goes through the shared,
        /// reference-counted cache.
        /// </summary>
        public override async Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {

            if (!Connection.Connected)
            {
                return BaseItem.EmptyList;
            }

            if (mode == ViewMode.ContentViewStructure)
            {
                // When viewing all documents, do NOT load the entire hierarchy.
                return BaseItem.EmptyList;
            }

            if (mode == ViewMode.ActionStructure)
            {
                // When loading the hierarchy for action pick, only load Folders
                return await Connection.GetItems(this, new Type[] { typeof(FolderItem) }, false);
            }

            CacheItems cachedItems = null;
            IBaseItemCollection items = null;
            // The fetch happens outside the lock because await cannot occur inside one. If two
            // callers both fetch, only the first to take the lock builds the cache, and the
            // other's result goes unused.
            if (m_items == null)
            {
                items = await Connection.GetItems(
                    this,
                    new Type[] { typeof(FileItem), typeof(FolderItem), typeof(VirtualFolderItem),
                            typeof(FileLinkItem), typeof(FolderLinkItem) },
                    false);
            }

            lock (this)
            {
                if (m_items == null)
                {
                    // Items are null here if no fetch was made because the cache existed, but the
                    // cache was dropped before the lock was taken; the caller then gets null.
                    if (items == null)
                    {
                        return null;
                    }

                    m_items = new CacheItems();

                    m_items.Items = new CompositeBaseItemCollection();
                    m_items.FavsCheckouts = new ObservableCollection<BaseItem>();
                    // Checkouts always come first, favorites second when either download
                    // permission is held, and recent edits are appended last.
                    m_items.FavsCheckouts.Insert(0, Connection.CheckoutsRootItem);
                    if (Helper.HasPermission(Connection.Configuration, ConnectionConfiguration.PERM_BASE_FILE_DOWNLOADGUEST)
                        || Helper.HasPermission(Connection.Configuration, ConnectionConfiguration.PERM_BASE_FILE_DOWNLOADHOST))
                    {
                        m_items.FavsCheckouts.Insert(1, Connection.FavoritesRootItem);
                    }
                    if (Connection.Configuration != null && Helper.HasPermission(Connection.Configuration, DMSConnection.RECENT_EDITS))
                    {
                        m_items.FavsCheckouts.Add(Connection.RecentEditsRootItem);
                    }
                    // Composite order: the checkout and favorites group, then plugin roots, then
                    // the server's own items.
                    m_items.Items.AddCollection(m_items.FavsCheckouts);

                    m_items.Items.AddCollection(Connection.GetPluginRootItems());
                    m_items.Items.AddItemCollection(items);
                }

                // Each call adds one reference; the wrapper's release callback removes it through
                // ReleaseItems.
                m_items.RefCount++;
                cachedItems = m_items;
            }

            if (mode == ViewMode.ContentView)
            {
                // ContentView shows everything except plugin items that are not visible in this
                // mode.
                return new FilteredBaseItemCollection(
                    new WrappedBaseItemCollection(cachedItems.Items, () => ReleaseItems(cachedItems)),
                    (a) => !(a is PluginItem) || (a as PluginItem).VisibleIn(mode),
                    true);
            }
            else
            {
                // Remaining modes show folders, virtual folders and plugin loaders, plus plugin
                // items that report themselves visible.
                var validTypes = new Type[] { typeof(FolderItem), typeof(VirtualFolderItem) };
                return new FilteredBaseItemCollection(
                    new WrappedBaseItemCollection(cachedItems.Items, () => ReleaseItems(cachedItems)),
                    (a) =>
                    {
                        if (a is PluginItem)
                        {
                            return (a as PluginItem).VisibleIn(mode);
                        }
                        if (a is PluginLoaderItem)
                        {
                            return true;
                        }
                        return validTypes.Any((x) => x.IsInstanceOfType(a));
                    },
                    true);
            }
        }

        /// <summary>
        /// Disposes the collection when the count reaches zero, and clears m_items only if it still
        /// points to this cache, so a newer cache built after a drop is left untouched.
        /// </summary>
        private void ReleaseItems(CacheItems items)
        {
            lock (this)
            {
                items.RefCount--;
                if (items.RefCount <= 0)
                {
                    items.Items?.Dispose();
                    items.FavsCheckouts = null;
                    if (m_items == items)
                    {
                        m_items = null;
                    }
                }
            }
        }

        public override bool HasChildren(ViewMode mode)
        {
            if (!Connection.Connected)
            {
                return false;
            }

            if (mode == ViewMode.ContentView)
            {
                // With NumContainers set to 1, this is true whenever connected.
                return (NumChildren + NumContainers) != 0;
            }
            else if (mode == ViewMode.ContentViewStructure)
            {
                return NumContainers != 0;
            }
            else if (mode == ViewMode.ActionStructure)
            {
                // Action pick also counts plugin root items that are visible in that mode.
                return NumContainers > 0
                    || Connection.GetPluginRootItems().Any((a) => (a as PluginItem)?.VisibleIn(mode) ?? false);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Filters children by mode; ContentView accepts every item, and other unlisted modes
        /// accept none.
        /// </summary>
        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            if (mode == ViewMode.ActionStructure)
            {
                return item is FolderItem
                    || ((item is PluginItem) && (item as PluginItem).VisibleIn(ViewMode.ActionStructure));
            }
            else if (mode == ViewMode.ContentViewStructure)
            {
                return (item is FolderItem) || (item is VirtualFolderItem);
            }

            return mode == ViewMode.ContentView;
        }


        #region BaseDMSDocument properties
        // Root nodes and plugins have NO Deps
        public bool HasFileDeps(bool forEdit) => false;
        public FileGroupList GetDeps(bool forEdit) => null;
        protected override uint SortLevel => 300;


        public string ParentId => String.Empty;
        public string FileId => Id;
        public string FileName => null;
        public CKVersion Version => CKVersion.Zero;
        public byte[] Hash => null;
        public long Size => 0;
        public bool IsVersion => false;
        public bool IsFavorite => false;
        public bool AlertUserOnChange => false;
        public bool CreateVersionCreate => false;
        public bool CreateVersionCheckin => false;
        public bool AutomaticOCR => false;
        public bool CanOpen => false;
        public bool CanDatevExport => false;
        public bool CanEdit => false;
        public bool CanRevertTo => false;
        public bool CanDelete => false;
        public bool CanDestroy => false;
        public bool CanCheckout => false;
        public bool CanStopCheckout => false;
        public bool CanUpdateCheckout => false;
        public bool CanBeFavorite => false;
        public bool CanAlertUserOnChange => false;
        /// <summary>
        /// Needs both the save permission and the ADD_FILE credential. Reading Credentials may
        /// start a background fetch, so this can stay false until the credentials arrive.
        /// </summary>
        public bool CanAddFiles => Helper.HasPermission(Connection.Configuration, ConnectionConfiguration.PERM_BASE_FILE_SAVE) && Credentials.Contains(Credential.ADD_FILE);
        public bool CanReadInfo => true;
        public virtual bool CanRename => false;
        public bool CanCreate => false;
        public bool CanCreateVersion => CanCreate;
        public bool CanArchive => false;
        public bool CanLinkTo => false;
        /// <summary>
        /// Points at the server itself, with no structure or content path.
        /// </summary>
        public GotoPath GotoPath => new GotoPath { Server = Connection, StructurePath = null, ContentPath = null };
        #endregion BaseDMSDocument properties

        #region ITreeViewItem
        public override string LabelString
        {
            get
            {
                // The display name from the content connection is preferred over the user name;
                // either is shown in parentheses, such as "(name)", and empty when neither is set.
                lock (Connection)
                {
                    if (!String.IsNullOrWhiteSpace(Connection.ContentConnection?.UserDisplayName))
                    {
                        // Display full operator name when content could be loaded
                        return "(" + Connection.ContentConnection?.UserDisplayName + ")";
                    }
                    if (!String.IsNullOrWhiteSpace(Connection.UserName))
                    {
                        return "(" + Connection.UserName + ")";
                    }
                }
                return String.Empty;
            }
        }
        #endregion ITreeViewItem

        /// <summary>
        /// The action list is built once and rebuilt if CanAddFiles has become true since, for
        /// example after the rights finished loading.
        /// </summary>
        public override Task<IEnumerable<IExtAction>> GetExternalActions()
        {
            // If CanAddFiles later becomes false, the existing list, including any save action, is
            // kept unchanged.
            if (m_actions == null || (CanAddFiles && !m_actions.OfType<FolderSaveAction>().Any()))
            {
                m_actions = new List<IExtAction>();
                if (CanAddFiles)
                {
                    m_actions.Add(new FolderSaveAction(this));
                }
            }
            // The list is built synchronously, so an already completed task is returned.
            return Task.FromResult(m_actions.AsEnumerable());
        }
    }
}
