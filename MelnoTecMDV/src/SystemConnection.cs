using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using TorroNix.Collections;
using TorroNix.SystemItems;

namespace TorroNix
{
    /// <summary>
    /// Where a connection's settings came from and whether it hands out the global settings (the
    /// ini file's connections first, then the ones the user added).
    /// </summary>
    internal enum GlobalSettingsState
    {
        IniUsedForGlobalSettings = 0,
        IniCandidateForGlobalSettings = 1,
        UserCandidateForGlobalSettings = 2,
    }

    /// <summary>
    /// One DMS connection of the client (server, cloud or local PAC archive) as the program uses it:
    /// the DMS connection from the connection library with its login, session and events, the items
    /// of its tree (created from the server's entries and kept while they are in use), the plug-in
    /// add-ons loaded for it, and the settings the client keeps for it. The connections registered
    /// for the tree are held in a static list.
    /// </summary>
    internal class SystemConnection : INotifyPropertyChanged, IDisposable, IBgProgressCommunication
    {
        #region Registered connections

        /// <summary>
        /// Connections, RegisterRoot and Dispose lock on this collection. ConnectionList hands it
        /// out live and without the lock.
        /// </summary>
        private static readonly ObservableCollection<SystemConnection> s_Connections = new ObservableCollection<SystemConnection>();

        /// <summary>The registered connections (a snapshot).</summary>
        public static IEnumerable<SystemConnection> Connections
        {
            // This copies under the lock, so callers can enumerate while connections are added or
            // removed.
            get { lock (s_Connections) return s_Connections.ToArray(); }
        }

        /// <summary>The registered connections as a live list (the tree's root level follows it).</summary>
        public static ObservableCollection<SystemConnection> ConnectionList => s_Connections;

        public static event EventHandler<DataEventArgs<BaseItem>> RootItemAdded;
        public static event EventHandler<DataEventArgs<BaseItem>> RootItemRemoved;

        /// <summary>Puts the connection into the tree (once).</summary>
        public void RegisterRoot()
        {
            lock (s_Connections)
            {
                // A second registration returns here, so RootItemAdded fires once per connection.
                if (s_Connections.Contains(this))
                    return;
                s_Connections.Add(this);
            }
            // The event is raised outside the lock, so handlers do not run while the lock is held.
            RootItemAdded?.Invoke(this, new DataEventArgs<BaseItem>(RootItem));
        }

        #endregion

        /// <summary>A plug-in add-on loaded for this connection.</summary>
        internal sealed class AddonInfo
        {
            public AddonInfo(string name, IDMSPluginMetadata metadata, IConnectionAddon addon)
            {
                Name = name;
                Metadata = metadata;
                Addon = addon;
            }

            public string Name { get; }
            public IDMSPluginMetadata Metadata { get; }
            public IConnectionAddon Addon { get; }
        }

        /// <summary>
        /// Items are held weakly: an id gives the same object while something holds it, but the
        /// cache never keeps an item alive. The lock on m_Items also guards m_Fields.
        /// </summary>
        private readonly Dictionary<string, WeakReference<BaseItem>> m_Items = new Dictionary<string, WeakReference<BaseItem>>();
        private readonly Dictionary<string, MetadataField> m_Fields = new Dictionary<string, MetadataField>();
        private readonly object m_DelayLock = new object();
        /// <summary>
        /// This counts nested RequestDelayedUpdates scopes. Collected ids are applied only when it
        /// returns to zero.
        /// </summary>
        private int m_DelayCount;
        private readonly HashSet<string> m_DelayedCacheIds = new HashSet<string>();
        private readonly HashSet<string> m_DelayedItemIds = new HashSet<string>();
        private readonly ObservableCollection<BaseItem> m_PluginRootItems = new ObservableCollection<BaseItem>();
        /// <summary>
        /// This list is replaced, never changed in place, and swapped under the m_PluginRootItems
        /// lock.
        /// </summary>
        private List<AddonInfo> m_Plugins = new List<AddonInfo>();
        private BaseItem m_RootItem;
        private CheckoutsRootItem m_CheckoutsRootItem;
        private FavoritesRootItem m_FavoritesRootItem;
        private RecentEditsRootItem m_RecentEditsRootItem;
        private Favorites m_Favorites;
        private RecentEdits m_RecentEdits;
        private bool m_Connecting;
        private bool m_Reconnecting;
        private bool m_Reinitializing;
        private bool m_Disposed;

        public SystemConnection(DMSConnection connection)
        {
            ContentConnection = connection;
            Id = Guid.NewGuid().ToString();
            // A new connection starts as a user candidate unless the loader sets another state.
            GlobalSettingsState = GlobalSettingsState.UserCandidateForGlobalSettings;
            // The task starts completed with false, so awaiting it before any session returns at
            // once.
            PluginLoadingTask = Task.FromResult(false);

            connection.SessionLost += OnSessionLost;
            connection.NewSession += OnNewSession;
            connection.ConnectionStatusChanged += (s, e) => OnStatusChanged();
            // m_Reconnecting stays set until OnNewSession or OnSessionLost clears it.
            connection.PerformReconnect += (s, e) => { m_Reconnecting = true; OnStatusChanged(); };
            // ServerConfigurationChanged is raised first, then ConfigChanged, along with a save of
            // the collected add-in settings.
            connection.ServerConfigurationChanged += (s, e) => { ServerConfigurationChanged?.Invoke(this, e); ConfigurationChanged(); };
            connection.ItemNotifications += (s, e) => ItemNotifications?.Invoke(this, e);
            connection.DiskQuotaInformation += (s, e) => DiskQuotaInformation?.Invoke(this, e);
            connection.DMSInformation += (s, e) => DMSInformation?.Invoke(this, e);
        }

        #region Identity and settings

        public DMSConnection ContentConnection { get; }

        /// <summary>Id of this client-side connection object (not the server's connection id).</summary>
        public string Id { get; }

        public string Name
        {
            get => ContentConnection.Name;
            set
            {
                // Events are raised only for a real change.
                if (ContentConnection.Name != value)
                {
                    ContentConnection.Name = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ServerName));
                }
            }
        }

        /// <summary>The name shown for the server in the tree.</summary>
        public string ServerName => Name;

        public string Uri => ContentConnection.Uri;

        /// <summary>The connection's address as used in links: cloud://client-id for a cloud, the file for a PAC archive.</summary>
        public Uri ConnectionUri
        {
            get
            {
                // A cloud takes precedence over PAC. Any other connection needs an absolute Uri,
                // otherwise the Uri constructor throws.
                if (IsCloudConnection)
                    return new Uri("cloud://" + ClientId);
                if (ContentConnection is PACConnection pac)
                    return new Uri(pac.Filename);
                return new Uri(Uri);
            }
        }

        public string ClientId => (ContentConnection as CloudConnection)?.ClientId;

        public string ConnectionId => ContentConnection.ConnectionId;

        public string ServerUserId => ContentConnection.ServerUserId;

        public string UserName => ContentConnection.UserName;

        /// <summary>Further addresses of the same server (from the ini file).</summary>
        public List<string> UriAliases { get; } = new List<string>();

        public bool IsCloudConnection => ContentConnection is CloudConnection;

        public bool IsServerConnection => ContentConnection is ServerConnection;

        /// <summary>The connection comes from the ini file and may not be changed or removed.</summary>
        public bool ReadOnly { get; set; }

        public bool AutoConnect { get; set; }

        public bool ShowNotifications { get; set; }

        public bool DoPhoneLookup { get; set; }

        public GlobalSettingsState GlobalSettingsState { get; set; }

        public ConnectionConfiguration Configuration => ContentConnection.Configuration;

        public MailConnectionConfiguration MailConfiguration => ContentConnection.MailConfiguration;

        #endregion

        #region State

        public bool Connected => ContentConnection.Connected;

        public bool Connecting
        {
            get => m_Connecting;
            private set
            {
                m_Connecting = value;
                OnPropertyChanged();
                OnStatusChanged();
            }
        }

        public bool LastConnectFailed { get; private set; }

        public string LastConnectFailedMessage { get; private set; }

        /// <summary>The library's status, with the client's own states while it connects, reconnects or reloads its plug-ins.</summary>
        public ConnectionStatus Status
        {
            get
            {
                // The order gives precedence: connecting over reconnecting over reinitializing
                // over the library's own status.
                if (m_Connecting)
                    return ConnectionStatus.CONNECTING;
                if (m_Reconnecting)
                    return ConnectionStatus.RECONNECTING;
                if (m_Reinitializing)
                    return ConnectionStatus.REINITIALIZING;
                return ContentConnection.Status;
            }
        }

        public ConnectionStatus State => Status;

        private void OnStatusChanged()
        {
            // The licence state is updated on every status change, before listeners are told.
            ConnectionManager.UpdateLicenseState();
            OnPropertyChanged(nameof(State));
            ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        #endregion

        #region Events

        public event EventHandler<SessionLostEventArgs> SessionLost;
        public event EventHandler NewSession;
        public event EventHandler ConnectionStatusChanged;
        public event EventHandler ServerConfigurationChanged;
        public event EventHandler ConfigChanged;
        public event EventHandler CachesDropped;
        public event EventHandler<DMSDiskQuotaNotificationArgs> DiskQuotaInformation;
        public event EventHandler<DMSStringEventArgs> DMSInformation;
        public event EventHandler<DataEventArgs<BaseItem>> FolderAccessDenied;
        public event EventHandler<DMSItemNotificationEventArgs> ItemNotifications;

        /// <summary>Raised before the connection is closed; a handler may refuse by setting Cancel.</summary>
        public event EventHandler<CancelEventArgs> Disconnecting;

        /// <summary>Other names of <see cref="ItemNotifications"/>.</summary>
        public event EventHandler<DMSItemNotificationEventArgs> ItemNotification
        {
            add => ItemNotifications += value;
            remove => ItemNotifications -= value;
        }

        public event EventHandler<DMSItemNotificationEventArgs> DmsItemNotification
        {
            add => ItemNotifications += value;
            remove => ItemNotifications -= value;
        }

        public event EventHandler<DMSItemNotificationEventArgs> OnItemNotification
        {
            add => ItemNotifications += value;
            remove => ItemNotifications -= value;
        }

        /// <summary>Tells the listeners that the connection's configuration changed.</summary>
        public void ConfigurationChanged()
        {
            ConfigChanged?.Invoke(this, EventArgs.Empty);
            Singleton<Config.OutlookAddinSettingsCollector, Config.OutlookAddinSettingsCollector>.Instance.SaveConfig(false);
        }

        private void OnNewSession(object sender, EventArgs e)
        {
            m_Reconnecting = false;
            // Caches are dropped before the add-ons load and before NewSession handlers run, so
            // nothing reads items of the old session. LoadPlugins only starts the loading;
            // handlers that need the add-ons await PluginLoadingTask.
            DropCaches();
            LoadPlugins();
            NewSession?.Invoke(this, e);
            OnStatusChanged();
        }

        private void OnSessionLost(object sender, SessionLostEventArgs e)
        {
            m_Reconnecting = false;
            SessionLost?.Invoke(this, e);
            OnStatusChanged();
        }

        /// <summary>Forgets the cached items and fields (they are loaded again when asked for).</summary>
        public void ClearCaches() => DropCaches();

        private void DropCaches()
        {
            // One lock guards both dictionaries. CachesDropped is raised after it is released.
            lock (m_Items)
            {
                m_Items.Clear();
                m_Fields.Clear();
            }
            CachesDropped?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Session

        public bool Connect(bool silent, bool noDefaultLogin, bool noErrorMessage = false)
            => Connect(null, silent, noDefaultLogin, noErrorMessage);

        /// <summary>
        /// Logs in (silent: only with what needs no dialog; noDefaultLogin: as an automatic connect,
        /// whose connection errors are only logged). True once connected.
        /// </summary>
        public bool Connect(IParentWindow pwin, bool silent, bool noDefaultLogin, bool noErrorMessage)
        {
            // An existing connection returns true without touching LastConnectFailed or its
            // message.
            if (Connected)
                return true;
            Connecting = true;
            try
            {
                // This is a copy because PerformLogin takes it by ref; the value it changes is not
                // used here.
                bool byAutoConnect = noDefaultLogin;
                bool? result = LoginHandling.PerformLogin(pwin, ContentConnection, silent, ref byAutoConnect, noErrorMessage, out string message);
                // The login result is a bool?, so null counts as a failure just like false.
                LastConnectFailed = result != true;
                LastConnectFailedMessage = result == true ? null : message;
                if (result == true)
                    ConnectionManager.UpdateConnection(this);
                return result == true;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                LastConnectFailed = true;
                LastConnectFailedMessage = ex.Unwrap().Message;
                // A thrown error shows a box only when the call is neither silent nor told to
                // suppress messages.
                if (!noErrorMessage && !silent)
                    Message.ErrorBox(pwin, tr._("Verbindung zu {0} fehlgeschlagen:\n{1}", Name, LastConnectFailedMessage));
                return false;
            }
            finally
            {
                // This runs for every outcome. Connecting is cleared last, so status listeners
                // already see the final failure fields.
                OnPropertyChanged(nameof(LastConnectFailedMessage));
                Connecting = false;
            }
        }

        /// <summary>
        /// Closes the session after asking the add-ons (any may refuse) and, with a message, the user.
        /// </summary>
        public bool UIDisconnect(IParentWindow pwin, string title, string message, bool dropSavedCredentials)
        {
            if (!Connected)
                return true;
            var args = new CancelEventArgs();
            Disconnecting?.Invoke(this, args);
            // Disconnecting handlers are asked first, then the add-ons in load order. Any stops at
            // the first refusal, so later add-ons are not asked. Nothing has changed yet when this
            // returns false.
            if (args.Cancel || Plugins.Any(a => !a.Addon.Disconnecting()))
                return false;
            // The user is asked last, so there is no question when a handler or add-on refuses.
            if (!string.IsNullOrEmpty(message) && Message.Question(pwin, message, title) != System.Windows.MessageBoxResult.Yes)
                return false;
            // The add-ons are unloaded while the session is still open, before the library
            // disconnects.
            UnloadPlugins();
            ContentConnection.Disconnect(dropSavedCredentials);
            if (dropSavedCredentials)
                LoginHandling.DropCredentials(ContentConnection);
            DropCaches();
            OnStatusChanged();
            return true;
        }

        public void ChangePassword(IParentWindow pwin)
        {
            LoginHandling.ChangePassword(pwin, ContentConnection);
        }

        public ServerInformations GetServerInformations() => ContentConnection.GetServerInformation();

        #endregion

        #region Plug-ins

        /// <summary>The loading of the session's plug-ins (true once they are loaded).</summary>
        public Task<bool> PluginLoadingTask { get; private set; }

        public IEnumerable<AddonInfo> Plugins
        {
            get { lock (m_PluginRootItems) return m_Plugins.ToArray(); }
        }

        /// <summary>
        /// Creates the add-on of every connection plug-in for the new session (with the settings the
        /// server has for it) and shows their root items; a loader item stands in the tree meanwhile.
        /// </summary>
        private void LoadPlugins()
        {
            // The previous add-ons are disposed first, so a new session never has two sets loaded.
            UnloadPlugins();
            var loader = new PluginLoaderItem(this);
            m_PluginRootItems.Add(loader);
            // This is set before the task starts, so the OnStatusChanged that follows in
            // OnNewSession already reports REINITIALIZING.
            m_Reinitializing = true;
            PluginLoadingTask = Task.Run(() =>
            {
                var plugins = new List<AddonInfo>();
                foreach (var plugin in PluginManager.Instance.ConnectionPlugins)
                {
                    try
                    {
                        // Only the plug-in's own entries count, matched by name ignoring case. For
                        // a repeated key the last value wins: (k=1), (k=2) gives k=2.
                        var config = (ContentConnection.PluginConfig ?? new PluginConfiguration[0])
                            .Where(a => string.Equals(a.PlugIn, plugin.Metadata.Name, StringComparison.OrdinalIgnoreCase))
                            .GroupBy(a => a.Key).ToDictionary(a => a.Key, a => a.Last().Value);
                        // The add-on's id is this connection's Id: the host finds the connection by it (IMelveVo's connectionId).
                        var addon = plugin.Value.Createinstance(ConnectionUri.ToString(), Id, config);
                        // An add-on that comes back null is skipped. One that throws is logged,
                        // and the other plug-ins still load.
                        if (addon != null)
                            plugins.Add(new AddonInfo(plugin.Metadata.Name, plugin.Metadata, addon));
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
                // m_Plugins is published before the root items reach the tree.
                lock (m_PluginRootItems)
                    m_Plugins = plugins;
                // Queued, not awaited: the start waits for this task on the dispatcher's thread.
                BaseItem.Dispatcher.InvokeAsync(() =>
                {
                    m_PluginRootItems.Remove(loader);
                    foreach (var plugin in plugins)
                        foreach (var root in plugin.Addon.RootItems ?? new ObservableCollection<ISystemItem>())
                            m_PluginRootItems.Add(new PluginItem(this, plugin.Name, root));
                });
                m_Reinitializing = false;
                OnStatusChanged();
                // The add-ons' Office/Outlook links are read once each has initialised.
                Task.WhenAll(plugins.Select(a => a.Addon.GetConfiguration())).ContinueWith(t => Singleton<Config.OutlookAddinSettingsCollector, Config.OutlookAddinSettingsCollector>.Instance.SaveConfig(false));
                // True means loading ran, even when some add-ons failed or were skipped.
                return true;
            });
        }

        /// <summary>Disposes the add-ons of the connection and takes their items out of the tree.</summary>
        public void UnloadPlugins()
        {
            AddonInfo[] plugins;
            // The swap under the lock means each add-on is disposed once; a second call finds an
            // empty list.
            lock (m_PluginRootItems)
            {
                plugins = m_Plugins.ToArray();
                m_Plugins = new List<AddonInfo>();
            }
            // Invoke is synchronous: the tree items are gone before the add-ons behind them are
            // disposed.
            BaseItem.Dispatcher.Invoke(() =>
            {
                // ToArray is used because disposing an item may change the collection.
                foreach (var item in m_PluginRootItems.OfType<IDisposable>().ToArray())
                    item.Dispose();
                m_PluginRootItems.Clear();
            });
            foreach (var plugin in plugins)
            {
                try
                {
                    plugin.Addon.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>The root items of the add-ons (a loader item while they load).</summary>
        public IBaseItemCollection GetPluginRootItems() => new WrappedBaseItemCollection(m_PluginRootItems);

        /// <summary>The handler of a link command: the client's own DMS links first, then the add-ons' handlers.</summary>
        public ILinkHandler FindLinkHandler(string name, TorroNix.FileView.Models.FileSystemViewModel fw)
        {
            // The client's DMS links take precedence over add-on handlers for the same name. Among
            // the add-ons, the first handler in load order wins.
            var dms = new DMSLinkHandler(this, fw);
            if (dms.CanProcessLink(name))
                return dms;
            return Plugins.SelectMany(a => a.Addon.LinkHandler ?? Enumerable.Empty<ILinkHandler>()).FirstOrDefault(a => a.CanProcessLink(name));
        }

        #endregion

        #region Root items

        /// <summary>The connection's node in the tree (server, cloud or PAC archive).</summary>
        public BaseItem RootItem
        {
            get
            {
                // The root item is created on first read, with its kind fixed by the connection
                // type.
                if (m_RootItem == null)
                {
                    if (IsCloudConnection)
                        m_RootItem = new CloudItem(this);
                    else if (ContentConnection is PACConnection)
                        m_RootItem = new PACItem(this);
                    else
                        m_RootItem = new ServerItem(this);
                }
                return m_RootItem;
            }
        }

        /// <summary>
        /// Created on first use and kept for the life of the connection.
        /// </summary>
        public CheckoutsRootItem CheckoutsRootItem => m_CheckoutsRootItem ??= new CheckoutsRootItem(this);

        public FavoritesRootItem FavoritesRootItem => m_FavoritesRootItem ??= new FavoritesRootItem(this);

        public RecentEditsRootItem RecentEditsRootItem => m_RecentEditsRootItem ??= new RecentEditsRootItem(this);

        public Favorites Favorites => m_Favorites ??= new Favorites(this);

        public RecentEdits RecentEdits => m_RecentEdits ??= new RecentEdits(this);

        #endregion

        #region Items

        private static FileSystemEntryType EntryTypes(Type[] types)
        {
            // Types not listed here add nothing. [FolderItem, FileItem] gives Folder|File, and no
            // match leaves Unknown.
            FileSystemEntryType result = FileSystemEntryType.Unknown;
            foreach (var type in types)
            {
                if (type == typeof(FolderItem))
                    result |= FileSystemEntryType.Folder;
                else if (type == typeof(FileItem))
                    result |= FileSystemEntryType.File;
                else if (type == typeof(FileLinkItem))
                    result |= FileSystemEntryType.FileLink;
                else if (type == typeof(FolderLinkItem))
                    result |= FileSystemEntryType.FolderLink;
                else if (type == typeof(FieldItem))
                    result |= FileSystemEntryType.Field;
                else if (type == typeof(FieldGroupItem))
                    result |= FileSystemEntryType.FieldGroup;
            }
            return result;
        }

        /// <summary>
        /// The item of an entry: the one already in use for its id (brought up to date), else a new
        /// one of the entry's kind.
        /// </summary>
        internal BaseItem GetItemForEntry(FileSystemEntry entry, BaseItem parent = null)
        {
            if (entry == null)
                return null;
            lock (m_Items)
            {
                // A cached item is reused only for the same entry type. It takes the new entry in
                // place, so views bound to it see the update. A changed type gets a new item that
                // replaces the cached one.
                if (m_Items.TryGetValue(entry.Id, out var weak) && weak.TryGetTarget(out var cached) && cached is FileSystemEntryItem fsi && fsi.Entry.Type == entry.Type)
                {
                    fsi.Entry = entry;
                    return cached;
                }
            }
            BaseItem item;
            // Type is a set of flags, so order decides. Folder is tested first and links before
            // File, so an entry flagged both Folder and FolderLink becomes a FolderItem.
            if (entry.Type.HasFlag(FileSystemEntryType.Folder))
                item = new FolderItem(this, entry);
            else if (entry.Type.HasFlag(FileSystemEntryType.FileLink))
                item = new FileLinkItem(this, entry);
            else if (entry.Type.HasFlag(FileSystemEntryType.FolderLink))
                item = new FolderLinkItem(this, entry);
            else if (entry.Type.HasFlag(FileSystemEntryType.FieldGroup))
                item = new FieldGroupItem(this, entry);
            else if (entry.Type.HasFlag(FileSystemEntryType.Field))
                item = new FieldItem(this, entry);
            else if (entry.Type.HasFlag(FileSystemEntryType.File) || entry.Type.HasFlag(FileSystemEntryType.Subfile))
                item = new FileItem(this, entry);
            else
                return null;
            // Parent is set only when given. An item created from an id alone has none.
            if (parent != null)
                item.Parent = parent;
            // Two threads creating the same id both return their own item, and the cache keeps the
            // later one.
            lock (m_Items)
                m_Items[entry.Id] = new WeakReference<BaseItem>(item);
            return item;
        }

        /// <summary>
        /// The children of the given kinds below an item; a folder the user may not open gives an
        /// empty list and, unless ignored, the FolderAccessDenied event.
        /// </summary>
        public async Task<IBaseItemCollection> GetItems(BaseItem parent, Type[] types, bool ignorePermissionDenied)
        {
            // The requested item types become the server's entry-type flags, via EntryTypes.
            var result = await ContentConnection.GetChildEntriesAsync(parent.Id, EntryTypes(types));
            var items = new BaseItemCollection();
            // A null result gives an empty list without the access-denied event.
            if (result == null)
                return items;
            if (result.PermissionDenied)
            {
                if (!ignorePermissionDenied)
                    FolderAccessDenied?.Invoke(this, new DataEventArgs<BaseItem>(parent));
                return items;
            }
            foreach (var entry in result.Entries ?? new FileSystemEntry[0])
            {
                var item = GetItemForEntry(entry, parent);
                // Only instances of the requested types are added. Other entries the server
                // returns are dropped, though they are still cached.
                if (item != null && types.Any(t => t.IsInstanceOfType(item)))
                    items.Add(item);
            }
            return items;
        }

        /// <summary>The item of an id (the root item for the empty id); null when the server has no such entry.</summary>
        public BaseItem GetItem(string id)
        {
            // A null, empty or root id gives the root item without asking the server.
            if (string.IsNullOrEmpty(id) || id == RootItem.Id)
                return RootItem;
            lock (m_Items)
            {
                if (m_Items.TryGetValue(id, out var weak) && weak.TryGetTarget(out var cached))
                    return cached;
            }
            // A cache miss asks the server synchronously. An unknown id gives null.
            return GetItemForEntry(ContentConnection.GetEntries(new[] { id })?.FirstOrDefault());
        }

        /// <summary>The item of an id as it stands in a link (escaped).</summary>
        public Task<BaseItem> GetItemAsync(string id)
        {
            // Link ids are escaped, so "a%20b" is looked up as "a b". This runs on the thread pool
            // because GetItem may block on the server.
            return Task.Run(() => GetItem(System.Uri.UnescapeDataString(id)));
        }

        public IEnumerable<FileSystemEntryItem> GetFavorites(Type[] types)
            => ContentConnection.GetFavorites(EntryTypes(types))?.Select(a => GetItemForEntry(a)).OfType<FileSystemEntryItem>().ToArray();

        public IEnumerable<FileSystemEntryItem> GetRecentEdits()
            => ContentConnection.GetRecentEdits()?.Select(a => GetItemForEntry(a)).OfType<FileSystemEntryItem>().ToArray();

        public IEnumerable<FileSystemEntryItem> GetLockedItems(Type[] types)
            => ContentConnection.GetLockedEntries(EntryTypes(types))?.Select(a => GetItemForEntry(a)).OfType<FileSystemEntryItem>().ToArray();

        /// <summary>
        /// Until the returned object is disposed, UpdateCache and UpdateItems only collect their ids;
        /// they are done once at the end.
        /// </summary>
        public IDisposable RequestDelayedUpdates()
        {
            // Scopes nest: only the outermost one applies the collected ids.
            lock (m_DelayLock)
                m_DelayCount++;
            // DelegateDisposable runs this at most once, so disposing a scope twice lowers the
            // count only once.
            return new DelegateDisposable(() =>
            {
                string[] caches, items;
                lock (m_DelayLock)
                {
                    // An inner scope leaves the collected ids for the outer one.
                    if (--m_DelayCount > 0)
                        return;
                    caches = m_DelayedCacheIds.ToArray();
                    items = m_DelayedItemIds.ToArray();
                    m_DelayedCacheIds.Clear();
                    m_DelayedItemIds.Clear();
                }
                // These run outside the lock. The count is already zero, so they are not collected
                // again.
                foreach (var id in caches)
                    UpdateCache(id);
                if (items.Length > 0)
                    UpdateItems(items);
            });
        }

        private BaseItem CachedItem(string id)
        {
            if (string.IsNullOrEmpty(id))
                return RootItem;
            lock (m_Items)
                return m_Items.TryGetValue(id, out var weak) && weak.TryGetTarget(out var item) ? item : null;
        }

        /// <summary>The children of the item changed: the views showing them load them again.</summary>
        public void UpdateCache(string id)
        {
            lock (m_DelayLock)
            {
                if (m_DelayCount > 0)
                {
                    // A null id is kept as the empty string, which CachedItem maps to the root
                    // item. The set drops duplicates.
                    m_DelayedCacheIds.Add(id ?? string.Empty);
                    return;
                }
            }
            // Only a live item is notified. An id with no item in use does nothing.
            CachedItem(id)?.OnStructureChanged();
        }

        public void UpdateCache(BaseItem item) => UpdateCache(item?.Id);

        /// <summary>The items in use for these ids take the server's current entries.</summary>
        public void UpdateItems(params string[] ids)
        {
            lock (m_DelayLock)
            {
                if (m_DelayCount > 0)
                {
                    foreach (var id in ids)
                        m_DelayedItemIds.Add(id);
                    return;
                }
            }
            // The server is asked only for ids with a live item, each once.
            var inUse = ids.Where(a => CachedItem(a) is FileSystemEntryItem).Distinct().ToArray();
            if (inUse.Length == 0)
                return;
            foreach (var entry in ContentConnection.GetEntries(inUse) ?? new FileSystemEntry[0])
                GetItemForEntry(entry);
        }

        public void UpdateItems(BaseItem[] items) => UpdateItems(items.Select(a => a.Id).ToArray());

        #endregion

        #region Fields

        /// <summary>The field of an id, kept for the connection; its definition loads in the background (again when marked NeedsUpdate).</summary>
        public MetadataField GetField(string id)
        {
            MetadataField field;
            lock (m_Items)
            {
                // This lock also guards m_Fields; DropCaches clears both dictionaries under it.
                if (!m_Fields.TryGetValue(id, out field))
                    m_Fields[id] = field = new MetadataField(this, id);
            }
            field.Load();
            return field;
        }

        /// <summary>The field's server definition once loaded (null when the field does not exist).</summary>
        public Task<MetaField> GetFieldAsync(string id) => GetField(id).Load().ContinueWith(t => t.Result.ServerField);

        public IEnumerable<MetaField> GetFields(string[] ids) => ContentConnection.GetFieldData(ids);

        public string CreateField(string parentId, MetaField field) => ContentConnection.CreateField(parentId, field);

        public string CreateFieldGroup(string parentId, string name) => ContentConnection.CreateFieldGroup(parentId, name);

        /// <summary>Creates the field in the group item; the group's children are read again.</summary>
        public string CreateField(BaseItem parent, MetaField field)
        {
            var id = CreateField(parent.Id, field);
            UpdateCache(parent);
            return id;
        }

        public string CreateFieldGroup(BaseItem parent, string name)
        {
            var id = CreateFieldGroup(parent.Id, name);
            UpdateCache(parent);
            return id;
        }

        public void RemoveField(BaseItem item)
        {
            ContentConnection.RemoveField(item.Id);
            // With no parent, UpdateCache(null) refreshes the root item.
            UpdateCache(item.Parent);
        }

        public void RemoveFieldGroup(BaseItem item)
        {
            ContentConnection.RemoveFieldGroup(item.Id);
            UpdateCache(item.Parent);
        }

        public void UpdateFieldData(MetaField field)
        {
            ContentConnection.UpdateFieldData(field);
            // The field is marked so its definition is read from the server again.
            GetField(field.Id).NeedsUpdate = true;
        }

        public FolderInfo[] FoldersWithField(string fieldId) => ContentConnection.GetFoldersWithField(fieldId);

        #endregion

        #region Files and folders

        public FileSystemEntry[] GetEntries(string[] ids) => ContentConnection.GetEntries(ids);

        /// <summary>The children of parent of these types, uncached (with the server's permission-denied mark).</summary>
        public EntriesResult GetEntries(string parent, FileSystemEntryType types) => ContentConnection.GetChildEntries(parent, types);

        public FolderInfo GetFolder(string id) => ContentConnection.GetFolder(id);

        public Task<FolderInfo> GetFolderAsync(string id) => ContentConnection.GetFolderAsync(id);

        public FolderInfo[] GetFolders(string[] ids) => ContentConnection.GetFolders(ids);

        public FileDataInfo GetFile(string id) => ContentConnection.GetFile(id);

        /// <summary>A file's info with that of its newest version (when it has one).</summary>
        public async Task<FileVersionData> GetFileAsync(string id)
        {
            var info = await ContentConnection.GetFileAsync(id);
            if (info == null)
                return null;
            // Without a MaxVersion, the version part is null.
            var version = string.IsNullOrEmpty(info.MaxVersion) ? null : await ContentConnection.GetVersionAsync(id, info.MaxVersion, true);
            return new FileVersionData(info, version);
        }

        public FileDataInfo[] GetFiles(params string[] ids) => ContentConnection.GetFiles(ids);

        public VersionInfo GetVersion(string id, string version, bool withMetadata = false) => ContentConnection.GetVersion(id, version, withMetadata);

        /// <summary>Versions by id ("fileId@version"; a plain file id gives all its versions); session: with their metadata.</summary>
        public VersionInfo[] GetVersions(string[] ids, bool session = false) => ContentConnection.GetVersions(ids, session);

        /// <summary>All versions of a file.</summary>
        /// <summary>The file's versions as items (children of the file).</summary>
        public IEnumerable<VersionItem> GetVersions(BaseItem file)
            => (ContentConnection.GetVersions(new[] { (file as IActionItem)?.FileId ?? file.Id }, true) ?? new VersionInfo[0]).Select(a => new VersionItem(this, a, file)).ToArray();

        public Task<IEnumerable<VersionItem>> GetVersionsAsync(BaseItem file) => Task.Run(() => GetVersions(file));

        public string CreateFolder(string parent, FolderInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            var id = ContentConnection.CreateFolder(parent, info, opt);
            UpdateCache(parent);
            return id;
        }

        public void ModifyFolder(FolderInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            ContentConnection.ModifyFolder(info, opt);
            UpdateItems(info.Id);
        }

        public void ModifyFile(FileDataInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            ContentConnection.ModifyFile(info, opt);
            UpdateItems(info.Id);
        }

        public void RenameEntry(string id, string newName)
        {
            ContentConnection.RenameEntry(id, newName);
            UpdateItems(id);
        }

        public void RenameEntry(BaseItem item, string newName) => RenameEntry(item.Id, newName);

        public void MoveEntry(string id, string newParent, string newName, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            // The library takes newName before newParent, the opposite order to this method.
            ContentConnection.MoveEntry(id, newName, newParent, opt);
        }

        public void MoveEntry(BaseItem item, BaseItem newParent, string newName, FileSystemEditOptions opt = FileSystemEditOptions.None)
            => MoveEntry(item.Id, newParent.Id, newName, opt);

        public int CopyEntries(IProgressStatus progress, string[] ids, string destination, FileSystemEditOptions opt = FileSystemEditOptions.None)
            => ContentConnection.CopyEntries(progress, ids, destination, opt);

        public int DeleteEntries(string[] ids) => ContentConnection.DeleteEntries(ids);

        public int DestroyEntries(string[] ids, bool ignoreDependencies, string comment) => ContentConnection.DestroyEntries(ids, ignoreDependencies, comment);

        /// <summary>Links source into parent under name; the new link's id.</summary>
        public string CreateLink(string parent, string source, string name)
        {
            var id = ContentConnection.CreateLink(parent, source, name);
            UpdateCache(parent);
            return id;
        }

        /// <summary>Writes the file (the version the item stands for) into the stream.</summary>
        public void ExtractToStream(IProgressStatus progress, BaseItem item, Stream stream, bool reloadHash = false)
        {
            var action = item as IActionItem;
            // A version of zero is passed as null, giving the file's current content.
            ContentConnection.DownloadToStream(progress, action?.FileId ?? item.Id, action == null || action.Version.IsZero ? null : action.Version.ToString(), stream, null, reloadHash);
        }

        public string UploadNewFile(IProgressStatus progress, string parentId, Stream stream, string name, FieldData[] metadata = null, FileSystemEditOptions opt = FileSystemEditOptions.None, FileImportDates dates = null)
            => ContentConnection.CreateFile(progress, parentId, name, stream, metadata, opt, dates);

        public string UploadNewFile(IProgressStatus progress, string parentId, string fileName, FieldData[] metadata = null, FileSystemEditOptions opt = FileSystemEditOptions.None)
            => UploadNewFile(progress, parentId, fileName, Path.GetFileName(fileName), metadata, opt);

        /// <summary>A subfile (preview PDF etc.) of a file: uploaded under the file, which the caller then links in its
        /// attachment data with the subfile's flags (subfileType, when given, is what the caller will mark it as).</summary>
        public string UploadNewFile(IProgressStatus progress, string fileId, string fileName, SubfileFlags? subfileType)
            => UploadNewFile(progress, fileId, fileName);

        /// <summary>Uploads the local file under another name.</summary>
        public string UploadNewFile(IProgressStatus progress, string parentId, string fileName, string newName, FieldData[] metadata, FileSystemEditOptions opt)
        {
            // The stream is closed after the upload, also when the upload throws.
            using (var stream = File.OpenRead(fileName))
                return UploadNewFile(progress, parentId, stream, newName, metadata, opt);
        }

        public void UpdateFile(IProgressStatus progress, string fileId, Stream stream, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            ContentConnection.UpdateFile(progress, fileId, stream, opt);
            UpdateItems(fileId);
        }

        public void UpdateFile(IProgressStatus progress, string fileId, string fileName, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            using (var stream = File.OpenRead(fileName))
                UpdateFile(progress, fileId, stream, opt);
        }

        public void CreateVersion(VersionInfo info, bool keepDate = false, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            ContentConnection.CreateVersion(info, keepDate, opt);
            UpdateItems(info.Id);
        }

        public void RevertToVersion(IActionItem item, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            ContentConnection.RevertToVersion(item.FileId, item.Version.ToString(), opt);
            UpdateItems(item.FileId);
        }

        public void ArchiveFile(string id, DateTime expirationDate, bool keepDate = false, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            ContentConnection.ArchiveFile(id, expirationDate, keepDate, opt);
            UpdateItems(id);
        }

        public void OcrFile(BaseItem item) => ContentConnection.OcrFile((item as IActionItem)?.FileId ?? item.Id);

        public int DMSXImport(string parent, Stream stream, string password) => ContentConnection.DMSXImport(parent, stream, password);

        public IEnumerable<SearchFileResult> PerformSearch(string query, Dictionary<string, string> options) => ContentConnection.PerformSearch(query, options);

        #endregion

        #region Locks

        /// <summary>Locks an entry; blockWrite false locks a custom entry (a configuration area) by its id instead.</summary>
        public EntryLock AcquireLock(string id, bool noExceptions = false, bool blockWrite = true) => ContentConnection.AcquireLock(new[] { id }, noExceptions, !blockWrite);

        public EntryLock AcquireLock(string[] ids, bool noExceptions, bool customEntry = false) => ContentConnection.AcquireLock(ids, noExceptions, customEntry);

        public EntryLock AcquireNamedLock(string name) => ContentConnection.AcquireNamedLock(name);

        public void AcquirePermanentLock(string groupId, string[] items, string machineId, DateTime? expire) => ContentConnection.AcquirePermanentLock(groupId, items, machineId, expire);

        public bool ReleasePermanentLock(string groupId, string[] items, bool noExceptions) => ContentConnection.ReleasePermanentLock(groupId, items, noExceptions);

        public void DropItemLock(string id, string lockGroup)
        {
            ContentConnection.DropLock(lockGroup, new[] { id });
            UpdateItems(id);
        }

        #endregion

        #region Favourites

        public void AddFavorite(string id) => ContentConnection.AddFavorite(id);

        public void RemoveFavorite(string id) => ContentConnection.RemoveFavorite(id);

        public void EnableFavoriteChangeNotifications(string id) => ContentConnection.EnableFavoriteChangeNotifications(id);

        public void DisableFavoriteChangeNotifications(string id) => ContentConnection.DisableFavoriteChangeNotifications(id);

        public IEnumerable<string> GetUserNotificationFavorites() => ContentConnection.GetUserNotificationFavorites();

        #endregion

        #region Permissions

        public Credential[] GetCredentials(string id) => ContentConnection.GetCredentials(id);

        public CredRule[] GetCredRules(string id, out bool stopInheritance, out bool? hideInaccessible) => ContentConnection.GetCredRules(id, out stopInheritance, out hideInaccessible);

        public void SaveCredRules(string id, CredRule[] rules, bool stopInheritance = false, bool? hideInaccessible = null, string sourceName = "", string sourceDisplayName = null)
            => ContentConnection.SaveCredRules(id, rules, stopInheritance, hideInaccessible, sourceName, sourceDisplayName);

        public CredObject[] GetCredObjects(string parent, params CredObjectType[] types) => ContentConnection.GetCredObjects(parent, types);

        public IEnumerable<SavedLogin> GetSavedLogins() => ContentConnection.GetSavedLogins();

        public void DropSavedLogins(SavedLogin[] logins) => ContentConnection.DropSavedLogins(logins);

        #endregion

        #region Users and administration

        public UserManagementUser[] GetAllUser() => ContentConnection.GetAllUser();

        public UserManagementGroup[] GetAllGroups() => ContentConnection.GetAllGroups();

        public UserManagementPasswordPolicy[] GetAllPasswordPolicies() => ContentConnection.GetAllPasswordPolicies();

        public string CreateUser(UserManagementUser user) => ContentConnection.CreateUser(user);

        public void ModifyUser(UserManagementUser user) => ContentConnection.ModifyUser(user);

        public void DeleteUser(string id) => ContentConnection.DeleteUser(id);

        public void UnlockUser(string id) => ContentConnection.UnlockUser(id);

        public void DeleteGroup(string id) => ContentConnection.DeleteGroup(id);

        public void CreatePasswordPolicy(UserManagementPasswordPolicy policy) => ContentConnection.CreatePasswordPolicy(policy);

        public void ModifyPasswordPolicy(UserManagementPasswordPolicy policy) => ContentConnection.ModifyPasswordPolicy(policy);

        public void DeletePasswordPolicy(string name) => ContentConnection.DeletePasswordPolicy(name);

        public void ConfirmTwoFactor(string code) => ContentConnection.ConfirmTwoFactor(code);

        public ConfigurationPart[] GetConfigurationParts(params string[] groupIds) => ContentConnection.GetConfigurationParts(groupIds);

        public void SetConfigurationParts(ConfigurationPart[] parts) => ContentConnection.SetConfigurationParts(parts);

        public IDictionary<string, string> GetConfigurationStrings() => ContentConnection.GetConfigurationStrings();

        public void SetConfigurationStrings(IDictionary<string, string> values) => ContentConnection.SetConfigurationStrings(values);

        public MailConnectionConfiguration GetMailConfiguration() => ContentConnection.GetMailConfiguration();

        public void SetMailConfiguration(MailConnectionConfiguration config) => ContentConnection.SetMailConfiguration(config);

        public void GenerateNewMailCertificate(string profileName) => ContentConnection.GenerateNewMailCertificate(profileName);

        /// <summary>
        /// The library takes cc and bcc before subject and profile, unlike this method.
        /// </summary>
        public void SendSystemMail(string to, string subject, string profile, string[] cc, string[] bcc, string language) => ContentConnection.SendSystemMail(to, cc, bcc, subject, profile, language);

        public void ModifyDmsParameters(DmsParameters parameters) => ContentConnection.ModifyDmsParameters(parameters);

        #endregion

        #region Background jobs and the PAC journal

        public Notification[] GetJobNotifications(int jobId) => ContentConnection.GetJobNotifications(jobId);

        public void CancelBackgroundJob(int jobId) => ContentConnection.CancelBackgroundJob(jobId);

        public void ResumeBackgroundJob(int jobId, Dictionary<string, string> arguments) => ContentConnection.ResumeBackgroundJob(jobId, arguments);

        /// <summary>A local archive keeps a journal of its changes.</summary>
        public bool HasJournalEntries => ContentConnection is PACConnection;

        /// <summary>Writes the archive's journal as CSV into the file.</summary>
        public void SaveJournalEntries(string fileName)
        {
            ((PACConnection)ContentConnection).SaveJournalTo(fileName);
        }

        #endregion

        public void Dispose()
        {
            // A second Dispose does nothing.
            if (m_Disposed)
                return;
            m_Disposed = true;
            bool removed;
            lock (s_Connections)
                removed = s_Connections.Remove(this);
            // RootItemRemoved fires only for a connection that was registered.
            if (removed)
                RootItemRemoved?.Invoke(this, new DataEventArgs<BaseItem>(RootItem));
            // The add-ons are unloaded before the connection they use is disposed.
            UnloadPlugins();
            m_Favorites?.Dispose();
            m_RecentEdits?.Dispose();
            ContentConnection.Dispose();
        }

        public override string ToString() => Name;

        private sealed class DelegateDisposable : IDisposable
        {
            private Action m_Action;

            public DelegateDisposable(Action action) => m_Action = action;

            /// <summary>
            /// Exchange hands the action to only one caller, so it runs at most once even with
            /// concurrent Dispose calls.
            /// </summary>
            public void Dispose() => Interlocked.Exchange(ref m_Action, null)?.Invoke();
        }
    }
}
