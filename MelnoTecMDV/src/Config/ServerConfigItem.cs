/*
 * Builds the configuration-tree node for one server connection: its child pages, its plug-in
 * pages, its icon and the general settings view with the server status overview. A status change
 * on the connection calls Update, which reconnects when asked, refreshes the icon and, the first
 * time the connection stands, adds the permitted pages and starts loading the plug-in config
 * items. Plug-in items flow from m_pluginConfigItems through a merged collection and a proxy
 * collection, which wraps each one, into ChildItems. The settings values are created lazily from
 * one shared ServerGeneralConfigGroup, which PerformSave applies and saves. Dispose detaches the
 * connection and global-settings handlers that the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TorroNix.Collections;
using TorroNix.Config.Views;
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using DevExpress.Mvvm;
using DefaultSettingsState = TorroNix.GlobalSettingsState;

namespace TorroNix.Config
{
    partial class ServerConfigItem : ModelValuesItem, IGroupParent
    {
        #region Fields

        /// <summary>
        /// Makes the EditControl getter alternate between trying a reconnect and giving up, so a
        /// failed connect does not trigger another attempt on the very next read.
        /// </summary>
        private bool m_DoReconnect = true;
        private SystemConnection m_Connection;
        private CompositeCollection<IDynTreeItem> m_ChildItems;
        /// <summary>
        /// Root of the plug-in pipeline: each addon's config item list is appended here; the merged
        /// and proxy collections below follow its changes.
        /// </summary>
        private CompositeCollection<IConfigItem> m_pluginConfigItems;
        private MergedConfigItemCollection m_mergedConfigItems;
        /// <summary>
        /// Wraps every merged plug-in item in a ServerPluginConfigItem; this collection is added to
        /// m_ChildItems, so the wrappers appear as tree children.
        /// </summary>
        private ProxyCollection<IDynTreeItem, IConfigItem> m_proxyCollection;
        private int m_SortIndex;

        private ModelValue<bool> m_AutoConnect;
        private ModelValue<bool> m_ShowNotifications;
        private ModelValue<bool> m_DoPhoneLookup;
        private ModelValue<bool> m_DefaultSettingsConnection;
        private IList<ModelValue> m_PluginModelValues;

        private Control m_EditControl;

        private List<ConfigGroup> m_Groups = new List<ConfigGroup>();
        /// <summary>
        /// Parent name under which the server's own status rows are grouped; plug-in status rows
        /// use the plug-in name instead.
        /// </summary>
        private const string m_ServerParentName = "server";
        private ServerGeneralConfigGroup m_ConfigGroup;

        /// <summary>
        /// Factor between adjacent size units; ConvertSizes divides by it until the larger value
        /// drops below it.
        /// </summary>
        private const long ByteOverflow = 1024;
        /// <summary>
        /// Indexed by the number of divisions done in ConvertSizes: 0 is bytes, 1 kilobytes, and so
        /// on up to terabytes.
        /// </summary>
        private string[] sizeUnitNames = new[] { tr._("ByteSizeUnit"), tr._("KilobyteSizeUnit"), tr._("MegabyteSizeUnit"), tr._("GigabyteSizeUnit"), tr._("TerabyteSizeUnit")}; 

        #endregion // Fields

        #region Constructors

        public ServerConfigItem(ConfigModel model, SystemConnection connection)
            : base(model, connection.Id, tr._("PathFormatmServers", connection.Name))
        {
            Name = connection.Name;

            m_pluginConfigItems = new CompositeCollection<IConfigItem>();
            m_mergedConfigItems = new MergedConfigItemCollection(m_pluginConfigItems);
            // The factor passes this item and its Id, so each plug-in page is built as a child of
            // this server.
            m_proxyCollection = new ProxyCollection<IDynTreeItem, IConfigItem>(m_mergedConfigItems, cItem => new ServerPluginConfigItem(this, Id, cItem));
            // Newly added plug-in pages are expanded as soon as they arrive; see
            // Collection_CollectionChanged.
            m_proxyCollection.CollectionChanged += Collection_CollectionChanged;

            // Default position among sibling nodes; UpdateSortIndex can change it later.
            m_SortIndex = 20;
            m_ChildItems = new CompositeCollection<IDynTreeItem>();
            m_Connection = connection;
            m_Connection.ConnectionStatusChanged += Connection_ConnectionStatusChanged;

            // The null source subscribes to the static event; the weak manager keeps the handler
            // from holding this item alive. Dispose removes it with the same arguments.
            WeakEventManager<ConnectionManager, EventArgs>.AddHandler(null, nameof(ConnectionManager.GlobalSettingsConnectionChanged), ConnectionManager_GlobalSettingsConnectionChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                DisposeEditControl();

                // Ressourcen der ChildItems disposen.
                foreach(var childItem in m_ChildItems.OfType<IDisposable>().ToArray())
                {
                    childItem.Dispose();
                }
                m_ChildItems.Clear();

                // The handler is detached before the proxy is disposed, so the teardown raises no
                // expand calls.
                m_proxyCollection.CollectionChanged -= Collection_CollectionChanged;
                m_proxyCollection.Dispose();
                m_pluginConfigItems.Clear();

                m_Connection.ConnectionStatusChanged -= Connection_ConnectionStatusChanged;

                WeakEventManager<ConnectionManager, EventArgs>.RemoveHandler(null, nameof(ConnectionManager.GlobalSettingsConnectionChanged), ConnectionManager_GlobalSettingsConnectionChanged);
            }

            base.Dispose(disposing);
        }

        #endregion // Constructors

        #region Properties

        public SystemConnection Connection
        {
            get { return m_Connection; }
        }

        #region IDynTreeGroupItem Member

        public override ObservableCollection<IDynTreeItem> ChildItems
        {
            get { return m_ChildItems; }
        }

        public override int SortIndex
        {
            get
            {
                return m_SortIndex;
            }
        }

        /// <summary>
        /// Raises no property change, so a sorted view picks the new value up only when it re-reads
        /// SortIndex.
        /// </summary>
        internal void UpdateSortIndex(int newValue)
        {
            m_SortIndex = newValue;
        }

        #endregion // Properties

        #endregion

        private void Connection_ConnectionStatusChanged(object sender, EventArgs e)
        {
            // Passes false so that a status change never starts a connect by itself; it only
            // refreshes the icon and builds the pages once connected.
            Update(false);
        }

        private void ConnectionManager_GlobalSettingsConnectionChanged(object sender, EventArgs e)
        {
            // Re-evaluated on every global change, since another connection becoming the
            // global-settings source changes this one's flag too.
            var isEditable = ConnectionManager.IsGlobalSettingsConnection(m_Connection);
            DefaultSettingsConnection.Value = isEditable;
        }

        #region Update

        internal void Update(bool reconnect = true)
        {
            // Marshals to the UI thread when called from elsewhere, because the work touches bound
            // collections; without a HelperService it runs on the calling thread.
            if (HelperService?.ThreadDispatcher.CheckAccess() == false)
            {
                HelperService.ThreadDispatcher.BeginInvoke(new Action(() => SafeUpdateInternal(reconnect)));
                return;
            }

            SafeUpdateInternal(reconnect);
        }

        private void SafeUpdateInternal(bool reconnect)
        {
            try
            {
                UpdateInternal(reconnect);
            }
            catch (Exception ex)
            {
                // Any failure is logged rather than raised, and the icon is refreshed so it still
                // matches the connection state.
                Logging.WriteException(ex);
                UpdateIcon();
            }
        }

        /// <summary>
        /// Connects first when asked, then builds the server's pages once the connection stands (each where the
        /// server grants it), the plug-ins' pages after them; the icon follows the connection state.
        /// </summary>
        private void UpdateInternal(bool reconnect)
        {
            // Connects only when asked and not yet connected; the three flags are passed on to
            // Connect unchanged.
            if (reconnect && !m_Connection.Connected)
                m_Connection.Connect(false, true, false);
            UpdateIcon();
            // Pages are built once: a disconnected server gets none, and a node that already has
            // children is left as it is, so later status changes only touch the icon.
            if (!m_Connection.Connected || m_ChildItems.Count != 0)
                return;

            // The server information may be null; its values are then passed on as null and only
            // the connection-type rows are shown.
            var serverInfo = m_Connection.GetServerInformations();
            InitEditControlModel(serverInfo?.InformationValues);

            var config = m_Connection.Configuration;
            var pages = new ObservableCollection<IDynTreeItem>();
            // The account page needs either user management or device management; user management
            // alone also adds the user and credential pages below.
            if (config != null && (Helper.HasPermission(config, DMSPermissions.USER_MANAGEMENT) || Helper.HasPermission(config, DMSConnection.DEVICE_MANAGEMENT)))
                pages.Add(new AccountManagementItem(this));
            if (config != null && Helper.HasPermission(config, DMSPermissions.USER_MANAGEMENT))
            {
                pages.Add(new UserManagementItem(this));
                pages.Add(new ServerCredentialSettingsItem(this));
            }
            if (config != null && Helper.HasPermission(config, DMSConnection.DMS_PARAMETERS))
                pages.Add(new ServerDmsParameterSettingsItem(this));
            if (config != null && Helper.HasPermission(config, DMSConnection.MAIL_SERVER_CONFIG))
                pages.Add(new ServerMailSettingsItem(this));
            // This permission and the next one work as opt-outs: the page is shown only when the
            // server does not grant them.
            if (config != null && !Helper.HasPermission(config, DMSConnection.NO_PUSH_SETTINGS))
                pages.Add(new PushedGlobalSettingsParentItem(this));
            if (config != null && !Helper.HasPermission(config, DMSConnection.NO_MENU_BACKGROUND))
                pages.Add(new MenuBackgroundItem(this));
            if (DMSOutlookSettingsIsAvailable(m_Connection))
                pages.Add(new ServerDMSOutlookSettingsItem(this));
            // Added only when the server lists at least one impersonation token.
            if (serverInfo?.ImpersonalisationTokens?.Any() == true)
                pages.Add(new ServerImpersonalisationItem(this, Model, serverInfo.ImpersonalisationTokens));
            // Fixed pages go first and the plug-in proxy after them, so plug-in pages sort behind
            // the server's own pages in the composite list.
            m_ChildItems.AddCollection(pages);
            m_ChildItems.AddCollection(m_proxyCollection);
            // Kept so callers can await the end of plug-in loading; the loading itself continues
            // asynchronously.
            PluginLoadingTask = UpdatePlugInItems();
        }

        #endregion

        #region TreeList

        public Task PluginLoadingTask { get; private set; }

        /// <summary>
        /// erzeugt / aktualisiert die TreeList der Plugin ConfigItems
        /// </summary>
        private async Task UpdatePlugInItems()
        {
            // notwendig, da durch die Vorerst nicht funktionierende Replikation beim Serverwechsel
            // sonst kurz die TreeView Fehlermeldungen ausgibt.
            await m_Connection.PluginLoadingTask;
            // A connection without plug-ins adds no plug-in pages.
            if (m_Connection.Plugins == null)
                return;

            foreach (var addonInfo in m_Connection.Plugins)
            {
                // An addon whose config item list is null is skipped; the others are still loaded.
                var configItems = await addonInfo.Addon.ConfigItems;
                if (configItems == null)
                {
                    continue;
                }

                if (HelperService?.ThreadDispatcher.CheckAccess() == false)
                {
                    // Each list is added on the UI thread and awaited, so lists arrive in plug-in
                    // order.
                    await HelperService.ThreadDispatcher.BeginInvoke(new Action(() => AddRootList(configItems)));
                    continue;
                }

                AddRootList(configItems);
            }
        }

        private void AddRootList(ObservableCollection<IConfigItem> configItems)
        {
            // Appending here makes the merged and proxy collections produce wrappers, which in
            // turn raise the CollectionChanged handled below.
            m_pluginConfigItems.AddCollection(configItems);
        }

        private void ExpandChilds(IEnumerable<IDynTreeItem> collection)
        {
            foreach(IDynTreeItem item in collection)
            {
                item.IsExpanded = true;
            }
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions matter; removals and resets are ignored, so an existing item keeps
            // its expanded state.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                ExpandChilds(e.NewItems.OfType<IDynTreeItem>());
            }
        }

        #endregion

        #region Icon

        private void UpdateIcon()
        {
            ConnectionStatus status = ConnectionStatus.NoConnection;
            var cloud = false;
            try
            {
                // Failures to read the status are logged, and the defaults then give a
                // "computer_disconnected" icon.
                status = m_Connection?.Status ?? status;
                cloud = m_Connection?.IsCloudConnection ?? false;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            // The key combines kind and state, for example "cloud_connected" or
            // "computer_disconnected"; every status other than HasConnection counts as
            // disconnected.
            string key = cloud ? "cloud" : "computer";
            key += "_";
            if (status == ConnectionStatus.HasConnection)
            {
                key += "connected";
            }
            else
            {
                key += "disconnected";
            }

            IconName = key;
        }

        #endregion

        /// <summary>
        /// Prüft ob das Config-Tab „Outlook“ links im Baum angezeigt werden.
        /// </summary>
        /// <param name="connection">Eine Verbindung.</param>
        private static bool DMSOutlookSettingsIsAvailable(SystemConnection connection)
        {
            var conn = connection;
            // Needs the Outlook update permission; a null connection or configuration means false.
            if (!(conn?.Configuration?.HasPermission(MelnoTec.DMS.Connection.DMSPermissions.PERMISSION_UpdateOutlook) == true))
            {
                return false;
            }

            // Also hidden when NO_PUSH_SETTINGS is granted; the comparison with false keeps a null
            // configuration from counting as available.
            return conn?.Configuration?.HasPermission(DMSConnection.NO_PUSH_SETTINGS) == false;
        }

        #region EditControl

        public ModelValue<bool> AutoConnect
        {
            get
            {
                // Each of these values is created once from the shared config group and then
                // reused, so the view and PerformSave work on the same instances.
                if(m_AutoConnect == null)
                    m_AutoConnect = new ModelValue<bool>(GetConfigInstance().AutoConnect);
                return m_AutoConnect;
            }
        }

        public ModelValue<bool> ShowNotifications
        {
            get
            {
                if(m_ShowNotifications == null)
                    m_ShowNotifications = new ModelValue<bool>(GetConfigInstance().ShowNotifications);
                return m_ShowNotifications;
            }
        }

        public ModelValue<bool> DoPhoneLookup
        {
            get
            {
                if(m_DoPhoneLookup == null)
                    m_DoPhoneLookup = new ModelValue<bool>(GetConfigInstance().DoPhoneLookup);
                return m_DoPhoneLookup;
            }
        }

        public ModelValue<bool> DefaultSettingsConnection
        {
            get
            {
                if(m_DefaultSettingsConnection == null)
                    m_DefaultSettingsConnection = new ModelValue<bool>(GetConfigInstance().DefaultSettingsConnection);
                return m_DefaultSettingsConnection;
            }
        }

        public IEnumerable<ModelValue> PluginModelValues
        {
            get
            {
                // The plug-in values are copied into a list once, so later reads return the same
                // snapshot.
                if(m_PluginModelValues == null)
                    m_PluginModelValues = new List<ModelValue>(GetConfigInstance().GetModelValues());
                return m_PluginModelValues;
            }
        }

        public override void PerformSave(bool allowException)
        {
            try
            {
                // Every edited value is written back first, then the config group persists them
                // all; if a value fails, nothing is saved.
                this.Values.ForEach(x => x.Apply());

                var configInstance = GetConfigInstance();
                configInstance?.Save();
            }
            catch(Exception ex)
            {
                // Callers that handle errors themselves get the exception; otherwise the message
                // is shown to the user.
                if(allowException)
                    throw;
                ShowSaveError(ex.Message);
            }
        }

        private ServerGeneralConfigGroup GetConfigInstance()
        {
            // Created lazily and kept, so every ModelValue property above reads from one instance.
            if (m_ConfigGroup == null)
            {
                m_ConfigGroup = new ServerGeneralConfigGroup(this, m_Connection);
            }

            return m_ConfigGroup;
        }

        #region EditControl

        private void InitEditControlModel(ServerInformationValue[] serverInfo)
        {
            // Runs when the pages are built; each call replaces ServerInformations with a fresh
            // collection, so old rows are dropped before the new ones are added.
            ServerName = m_Connection.Name;
            ServerInformations = new ObservableCollection<ServerInformation>();
            InitInfos(serverInfo);

            InitModelValues();
        }

        public override void DisposeEditControl()
        {
            if (m_EditControl != null)
            {
                // Verbundene DataTemplates disposen.
                m_EditControl.DataContext = null;
                m_EditControl = null;
            }
        }

        public override FrameworkElement EditControl
        {
            get
            {
                // With no connection this falls straight through to the base control.
                if (m_Connection != null)
                {
                    if (m_Connection.Connected)
                    {
                        // The view is built once; later reads refresh the status rows instead.
                        if (m_EditControl == null)
                        {
                            m_EditControl = new ServerGeneralSettings
                            {
                                DataContext = this
                            };
                        }
                        else
                        {
                            UpdateInfos();
                        }

                        return m_EditControl;
                    }
                    else if (m_DoReconnect)
                    {
                        // Connects asynchronously, then clears the flag and raises the change so
                        // this getter runs again. On that second read, if the connection still
                        // fails, the flag is reset to true and the base control is shown, so the
                        // next read tries again.
                        Model.HelperService.InvokeAsync(() =>
                        {
                            m_Connection.Connect(false, true, false);
                            m_DoReconnect = false;
                            RaisePropertyChanged(nameof(EditControl));
                        });
                    }
                    else
                    {
                        m_DoReconnect = true;
                    }
                }

                return base.EditControl;
            }
        }

        /// <summary>
        /// Reverting is only offered while the server is reachable.
        /// </summary>
        public override bool CanRevertToDefault => m_Connection?.Connected == true && base.CanRevertToDefault;

        public bool Available_DefaultSettingsConnection => ConnectionManager.GlobalSettingsIsAvailable(m_Connection);

        /// <summary>
        /// Also needs the connection to have a global-settings state other than the enum's default
        /// value.
        /// </summary>
        public bool GlobalSettingsConnectionIsEditable => ConnectionManager.GlobalSettingsConnectionIsEditable && m_Connection.GlobalSettingsState != default(DefaultSettingsState);

        /// <summary>
        /// Das Logo oben im Tab „Allgemein“
        /// </summary>
        public string ServerImageName
        {
            get
            {
                if(m_Connection != null)
                {
                    // A cloud connection is checked first; a connection that is neither cloud nor
                    // server gets no image.
                    if(m_Connection.IsCloudConnection)
                    {
                        return "dmscloud";
                    }
                    else if(m_Connection.IsServerConnection)
                    {
                        return "new_MelveVo_Android";
                    }
                }

                return null;
            }
        }

        public string ServerName
        {
            get;
            private set;
        }

        public ObservableCollection<ServerInformation> ServerInformations
        {
            get;
            private set;
        }

        #endregion // EditControl

        #region IGroupParent Member

        public GlobalConfigType GlobalConfigType
        {
            get { return GlobalConfigType.Client; }
        }

        public List<ConfigGroup> Groups
        {
            get { return m_Groups; }
        }

        #endregion // IGroupParent Member

        #region Server Informationen

        private void InitInfos(IEnumerable<ServerInformationValue> serverInformations)
        {
            // Cloud connections show client name and customer number; self-hosted servers show
            // version and address. The values stay empty when the content connection is not of the
            // matching type.
            if (m_Connection.IsCloudConnection)
            {
                var customerId = String.Empty;
                string clientName = String.Empty;
                if(m_Connection.ContentConnection is CloudConnection cloudConnection)
                {
                    customerId = cloudConnection.ClientId;
                    clientName = cloudConnection.ClientName;
                }

                UpdateInfo(m_ServerParentName, tr._("txtDMSServer"), clientName);
                UpdateInfo(m_ServerParentName, tr._("txtCustomerNr"), customerId);
            }
            else if (m_Connection.IsServerConnection)
            {
                string serverVersion = String.Empty;
                if (m_Connection.ContentConnection is ServerConnection serverConnection)
                {
                    serverVersion = serverConnection.ServerVersion;
                }

                UpdateInfo(m_ServerParentName, tr._("txtConnectionViaSelfHostedServer"), serverVersion);
                UpdateInfo(m_ServerParentName, tr._("txtServerAddress"), m_Connection.Uri);
            }

            // The rows from the server's information values are added after the connection rows.
            UpdateInfos(serverInformations);
        }

        private void UpdateInfos()
        {
            if (m_Connection.Connected)
            {
                // Called when the edit control is shown again; it is not awaited, so plug-in rows
                // may update later.
                UpdateInfos(m_Connection.GetServerInformations().InformationValues);
            }
        }

        /// <summary>
        /// Setzt die Server-Informationen in der Übersicht.
        /// </summary>
        private async Task UpdateInfos(IEnumerable<ServerInformationValue> informationValues)
        {
            if (informationValues != null)
            {
                foreach (var item in informationValues)
                {
                    bool isSize;
                    // Only the three known keys get a row; any other information value is skipped.
                    var name = GetName(item.Name, out isSize);
                    if (!String.IsNullOrEmpty(name))
                    {
                        double allowedSize;
                        double currentSize;
                        var text = GetText(item.CurrentValue, item.AllowedValue, isSize, out currentSize, out allowedSize);
                        // A bar is shown only when both values are present and the allowed size is
                        // positive, which also keeps the division below from dividing by zero.
                        if (!String.IsNullOrEmpty(item.CurrentValue) && !String.IsNullOrEmpty(item.AllowedValue) && allowedSize > 0)
                        {
                            const int MaxRangeValue = 10000;
                            // Scales to 0–10000 and clamps. Example: current 250 and allowed 1000
                            // give 10000·250/1000 = 2500, a quarter of the bar; a current above
                            // allowed caps at 10000.
                            var progressValue = Math.Max(Math.Min((int)((MaxRangeValue * currentSize) / allowedSize), MaxRangeValue), 0);
                            UpdateInfo(m_ServerParentName, name, text, true, progressValue, 0, MaxRangeValue);
                        }
                        else
                        {
                            UpdateInfo(m_ServerParentName, name, text);
                        }
                    }
                }
            }

            // The plug-ins must be loaded before their status items can be read.
            if (m_Connection.PluginLoadingTask != null)
                await m_Connection.PluginLoadingTask;

            foreach (var plugin in m_Connection.Plugins)
            {
                var statusItems = await plugin.Addon.GetPluginStatusItems();

                if (statusItems != null)
                {
                    foreach (var statusItem in statusItems)
                    {
                        // Items that carry progress bring their own range; the others show text
                        // only.
                        if(statusItem is IPluginStatusItemWithProgress pswp)
                            UpdateInfo(plugin.Name, pswp.Name, pswp.Text, true, pswp.CurrentValue, pswp.MinValue, pswp.MaxValue);
                        else
                            UpdateInfo(plugin.Name, statusItem.Name, statusItem.Text);
                    }
                }
            }
        }

        private void UpdateInfo(string parentName, string name, string text)
        {
            UpdateInfo(parentName, name, text, false, 0, 0, 0);
        }

        private void UpdateInfo(string parentName, string name, string text, bool displayProgressBar, int currentValue, int minValue, int maxValue)
        {
            ServerInformation item = null;
            // Rows are keyed by parent name and name together, using a case-sensitive comparison,
            // so the same name under two plug-ins gives two rows.
            foreach (var currentItem in ServerInformations)
            {
                if (String.Compare(parentName, currentItem.ParentName) == 0 && String.Compare(name, currentItem.Name) == 0)
                {
                    item = currentItem;
                    break;
                }
            }
            // A new key adds a row; a known key updates the existing row in place, so bindings on
            // it refresh without rebuilding the list.
            if (item == null)
            {
                ServerInformations.Add(new ServerInformation
                {
                    ParentName = parentName,
                    Name = name,
                    Text = text,
                    DisplayProgressBar = displayProgressBar,
                    CurrentValue = currentValue,
                    MinValue = minValue,
                    MaxValue = maxValue
                });
            }
            else
            {
                item.Text = text;
                item.DisplayProgressBar = displayProgressBar;
                item.CurrentValue = currentValue;
                item.MinValue = minValue;
                item.MaxValue = maxValue;
            }
        }

        private string GetName(string name, out bool isSize)
        {
            isSize = false;
            // Only the free-space entry is marked as a size and converted to units; the used-space
            // entry keeps raw numbers.
            if (name == "Witness.Total.DiskSpace.FreeBytes")
            {
                isSize = true;
                return tr._("FreeStorageSpace");
            }
            else if (name == "Witness.Total.DiskSpace.UsedBytes")
            {
                return tr._("UsedStorageSpace");
            }
            else if (name == "Witness.Total.Tasks.Count")
            {
                return tr._("CountOfRunningJobs");
            }
            else
            {
                return null;
            }
        }

        private string GetText(string currentValue, string allowedValue, bool isSize, out double currentSize, out double allowedSize)
        {
            string text = null;

            currentSize = 0;
            // A missing or unparsable string leaves the value at 0.
            double.TryParse(currentValue, out currentSize);
            allowedSize = 0;
            double.TryParse(allowedValue, out allowedSize);

            if (isSize)
            {
                string unit = null;
                // Both values are scaled by the same factor, so their ratio and the progress bar
                // computed from them stay unchanged.
                ConvertSizes(ref currentSize, ref allowedSize, out unit);
                // An empty current value shows only the allowed value, an empty allowed value
                // shows only the current one, and with both present the text reads "current von
                // allowed".
                if (String.IsNullOrEmpty(currentValue))
                {
                    text = String.Format("{0} {1}", allowedSize, unit);
                }
                else if (String.IsNullOrEmpty(allowedValue))
                {
                    text = String.Format("{0} {1}", currentSize, unit);
                }
                else
                {
                    text = String.Format("{0} von {1} {2}", currentSize, allowedSize, unit);
                }
            }
            else
            {
                if (String.IsNullOrEmpty(currentValue))
                {
                    text = allowedValue;
                }
                else if (String.IsNullOrEmpty(allowedValue))
                {
                    text = currentValue;
                }
                else
                {
                    text = currentValue + " von " + allowedValue;
                }
            }

            return text;
        }

        private void ConvertSizes(ref double currentSize, ref double allowedSize, out string unit)
        {
            int i = 0;
            for (; i < sizeUnitNames.Length; ++i)
            {
                // The larger of the two values picks the unit. Example: 1536 and 3072 are divided
                // once to 1.5 and 3, and 3 < 1024 stops the loop at index 1, the kilobyte unit.
                if (Math.Max(currentSize, allowedSize) < ByteOverflow)
                {
                    break;
                }
                currentSize /= ByteOverflow;
                allowedSize /= ByteOverflow;
            }

            unit = sizeUnitNames[i];
        }

        /// <summary>
        /// One status row in the overview; ParentName and Name are the lookup key and raise no
        /// change notification, while the other properties notify bound views.
        /// </summary>
        internal class ServerInformation : BindableBase
        {
            public string ParentName { get; set; }
            public string Name { get; set; }

            public string Text
            {
                get { return GetProperty(() => Text); }
                set { SetProperty(() => Text, value); }
            }

            public int MinValue
            {
                get { return GetProperty(() => MinValue); }
                set { SetProperty(() => MinValue, value); }
            }

            public int MaxValue
            {
                get { return GetProperty(() => MaxValue); }
                set { SetProperty(() => MaxValue, value); }
            }

            public int CurrentValue
            {
                get { return GetProperty(() => CurrentValue); }
                set { SetProperty(() => CurrentValue, value); }
            }

            public bool DisplayProgressBar
            {
                get { return GetProperty(() => DisplayProgressBar); }
                set { SetProperty(() => DisplayProgressBar, value); }
            }
        }

        #endregion // Server Informationen

        #endregion // EditControl
    }
}
