/*
 * Backs one connection's section of the home view. It builds that connection's main menu, its
 * drop-down tool button and a password-expiry notice, and keeps them in step with the connection's
 * events. The constructor starts LoadRootItems at once and hooks session, configuration and
 * property events through weak event managers, which Close removes again. A new session reloads
 * the menu, a lost session clears it, and a server configuration change replays the visibility
 * callbacks that GetDMSMenuItems stored in m_onUpdate. Connect drives a manual connect, resets the
 * toolbar so ToolItems rebuilds it lazily, and opens the DMS window when no plugin supplied menu
 * items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TorroNix.Collections;
using TorroNix.Config;
using TorroNix.Dashboard;
using TorroNix.FileView.Models;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;
using Microsoft.Win32;

namespace TorroNix.HomeView.Models
{
    /// <summary>
    ///     Model for the section of the home view that is shown for a single connection.
    /// </summary>
    internal class HomeViewConnectionModel : ViewModelBase, IHomeViewContent
    {
        /// <summary>
        ///     Merged view of the menu items.
        /// </summary>
        private MenuMergeCollection m_mergedMenu;

        /// <summary>
        ///     List of callbacks to execute when server configuration changes.
        /// </summary>
        private List<Action> m_onUpdate = new List<Action>();

        /// <summary>
        ///     Backing field for the advanced menu items.
        /// </summary>
        private ObservableCollection<object> m_advancedMenuItems;

        /// <summary>
        ///     Internal loading flag, allows <see cref="IsConnecting"/> to be <see langword="true"/> even when the connection is already established.
        /// </summary>
        private bool m_isLoading;

        /// <summary>
        ///     Internal connecting flag, allows <see cref="IsConnecting"/> to be <see langword="true"/> until the connection is established.
        /// </summary>
        private bool m_isConnecting;

        /// <summary>
        ///     Collection of tool items for <see cref="ToolItems"/>.
        /// </summary>
        private ObservableCollection<object> m_toolItems;

        /// <summary>
        ///     Advanced menu if the connection as a tool item.
        /// </summary>
        private ButtonModel m_toolButton;

        /// <summary>
        ///     Create a connection model.
        /// </summary>
        /// <param name="parent">Parent model.</param>
        /// <param name="connection">Associated connection.</param>
        public HomeViewConnectionModel(HomeViewModel parent, SystemConnection connection)
        {
            Parent = parent;
            Connection = connection;
            // m_mergedMenu is built over this very instance and is what MenuItems returns, so it
            // must be created from m_menuItems; the property is get-only, so later Clear and
            // AddCollection calls always act on the collection the merged view wraps.
            m_menuItems = new CompositeCollection<MenuItemModel>();
            m_mergedMenu = new MenuMergeCollection(m_menuItems);

            // LoadRootItems runs synchronously up to its first await. LoadingTask is still null at
            // this point, so the guard at the top of LoadRootItems lets the load start. If the
            // connection is not connected yet, the load only empties the menu and finishes.
            LoadingTask = LoadRootItems();

            // Connect catches and logs its own exceptions, so awaiting it inside the async lambda
            // does not surface them through the command.
            ConnectCommand = new DelegateCommand(
                async () => await Connect(),
                () => !Connection.Connected || !Connection.Connecting
            );

            // The weak event managers hold this model weakly, so the connection does not keep it
            // alive through these handlers; Close still removes them so a model that is no longer
            // used stops reacting.
            WeakEventManager<SystemConnection, EventArgs>.AddHandler(Connection, nameof(Connection.NewSession), ConnectionNewSession);
            WeakEventManager<SystemConnection, SessionLostEventArgs>.AddHandler(Connection, nameof(Connection.SessionLost), ConnectionSessionLost);
            WeakEventManager<SystemConnection, EventArgs>.AddHandler(Connection, nameof(Connection.ServerConfigurationChanged), ServerConfigurationChanged);
            // An empty property name subscribes to every property change of the connection;
            // ConnectionPropertyChanged then filters by name.
            PropertyChangedEventManager.AddHandler(Connection, ConnectionPropertyChanged, string.Empty);
        }

        /// <summary>
        ///     Internal list of menu items.
        /// </summary>
        private CompositeCollection<MenuItemModel> m_menuItems { get; }

        /// <summary>
        ///     Parent model.
        /// </summary>
        public HomeViewModel Parent { get; }

        /// <summary>
        ///     Release resources.
        /// </summary>
        public void Close()
        {
            // Must mirror the four registrations in the constructor with the same event names and
            // handler methods; any handler left registered keeps updating this model until it is
            // collected.
            WeakEventManager<SystemConnection, EventArgs>.RemoveHandler(Connection, nameof(Connection.NewSession), ConnectionNewSession);
            WeakEventManager<SystemConnection, SessionLostEventArgs>.RemoveHandler(Connection, nameof(Connection.SessionLost), ConnectionSessionLost);
            WeakEventManager<SystemConnection, EventArgs>.RemoveHandler(Connection, nameof(Connection.ServerConfigurationChanged), ServerConfigurationChanged);
            PropertyChangedEventManager.RemoveHandler(Connection, ConnectionPropertyChanged, string.Empty);
        }

        /// <summary>
        ///     Connect to the server.
        /// </summary>
        private async Task Connect()
        {
            try
            {
                // Set before the connect call so IsConnecting stays true in the gap between the
                // connection reporting Connected and the menu load finishing.
                m_isConnecting = true;
                ConnectionStatusChanged();

                // Must be executed immediately until wait for the result
                var connected = Connection.Connect(ParentWindow, false, false, true);
                // Plugin loading is awaited before the toolbar reset below, so the rebuilt
                // drop-down can list the plugins' actions.
                await Connection.PluginLoadingTask;

                // Immediately reset the toolbar, so is will be refreshed from scratch
                m_toolItems = null;
                // Clearing m_advancedMenuItems as well makes the next ToolItems read create a
                // fresh collection and button, instead of refilling the instance that the old
                // toolbar wrapped; the ToolItems change notice makes bindings read it again.
                m_advancedMenuItems = null;
                RaisePropertyChanged(nameof(ToolItems));

                if (connected)
                {
                    // Waits until the menu load ends so HasMenuItems is final before deciding
                    // whether to open the DMS window; LoadRootItems catches its own exceptions, so
                    // awaiting it does not throw from them.
                    await LoadingTask;

                    // HasMenuItems is true only when some plugin returned a non-empty menu.
                    // Example: two plugins whose menus hold 0 items each leave it false, so the
                    // DMS window is opened on the connection instead of showing a menu.
                    if (!HasMenuItems)
                    {
                        // GetOrStartDMSWindow is keyed by this parent window's Id; GotoPath is
                        // given only the server, with no structure or content path.
                        var window = MelnoTec.Common.Singleton<WindowManager, WindowManager>.Instance.GetOrStartDMSWindow(ParentWindow.Id);
                        window.GotoPath(new GotoPath { Server = Connection })
                            .ContinueWith(new Action<Task<BaseItem>>(task =>
                                {
                                    // A null navigation result leaves the window as it is;
                                    // otherwise the window work is posted through InvokeAsync so
                                    // it runs on the window's dispatcher whatever thread the
                                    // continuation runs on.
                                    if (task.Result != null)
                                    {
                                        window.Window.InvokeAsync(() =>
                                        {
                                            window.Window.Activate();
                                            if (window.FileViewModel != null)
                                            {
                                                window.FileViewModel.IsKeyFocussed = true;
                                            }
                                        });
                                    }
                                }
                            ));
                    }
                }
            }
            catch (Exception ex)
            {
                MelnoTec.Common.Logging.WriteException(ex);
            }

            // Reached after success and after a logged exception alike, since the catch takes
            // every exception; IsConnecting can then drop back once m_isLoading is false too.
            m_isConnecting = false;
            ConnectionStatusChanged();
        }

        /// <summary>
        ///     Is the menu beeing shown.
        /// </summary>
        public bool IsConnecting
        {
            // Example: Connecting true gives true; Connected true with either internal flag set
            // gives true; with Connected and Connecting both false the result is false even while
            // m_isLoading is set, so a failed connect hides the progress at once.
            get
            {
                // Show progress until the connection is established
                return Connection.Connecting || (Connection.Connected && (m_isConnecting || m_isLoading));
            }
        }

        /// <summary>
        ///     Is any menu item available.
        /// </summary>
        public bool HasMenuItems
        {
            // Written only by LoadRootItems; SetProperty raises PropertyChanged when the value
            // changes, and Connect reads the final value after awaiting LoadingTask.
            get { return GetProperty(() => HasMenuItems); }
            set { SetProperty(() => HasMenuItems, value); }
        }

        /// <summary>
        ///     Is a connection failed message available.
        /// </summary>
        public bool HasFailMessage => !String.IsNullOrWhiteSpace(Connection.LastConnectFailedMessage);

        /// <summary>
        ///     Connection status changed, fire all property changes.
        /// </summary>
        private void ConnectionStatusChanged()
        {
            // NotConnected and HasFailMessage are computed from the connection and have no
            // notifications of their own, so they are raised here together with IsConnecting;
            // MenuItems is included so bindings re-read the merged menu on every state flip.
            RaisePropertiesChanged(nameof(IsConnecting), nameof(NotConnected), nameof(HasFailMessage), nameof(MenuItems));
        }

        /// <summary>
        ///     Menu is not shown.
        /// </summary>
        public bool NotConnected => !IsConnecting && !Connection.Connected;

        /// <summary>
        ///     New session, need to reload the menu.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ConnectionNewSession(object sender, EventArgs e)
        {
            // If the previous load is still running, the new call only awaits it and returns
            // without reloading; UpdateToolButton refreshes the drop-down for the new Connected
            // state.
            LoadingTask = LoadRootItems();
            UpdateToolButton();
        }

        /// <summary>
        ///     Connection lost, clear the menu.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ConnectionSessionLost(object sender, SessionLostEventArgs e)
        {
            // Only the sub-collections are dropped; HasMenuItems keeps its last value until the
            // next load resets it.
            m_menuItems.Clear();
            UpdateToolButton();
        }

        /// <summary>
        ///     A viewmodel property changed of the associated connection.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps connection property names to the dependent properties of this model; any other
            // property name is ignored.
            if (e.PropertyName == nameof(SystemConnection.Name))
            {
                RaisePropertyChanged(nameof(Name));
            }

            if (e.PropertyName == nameof(SystemConnection.State) || e.PropertyName == nameof(SystemConnection.Connecting))
            {
                ConnectionStatusChanged();
            }

            if (e.PropertyName == nameof(SystemConnection.Configuration))
            {
                // The drop-down depends on the connection's permissions, so bindings re-read
                // ToolItems; the getter still returns the cached collection unless Connect has
                // cleared it.
                RaisePropertyChanged(nameof(ToolItems));
            }
        }

        /// <summary>
        ///     Connection name.
        /// </summary>
        public string Name => Connection.Name;

        /// <summary>
        ///     Connection highlight color.
        /// </summary>
        public Color? HighlightColor
        {
            get
            {
                return BackgroundImageManager.GetConnectionHighlight(Connection);
            }
        }

        /// <summary>
        ///     Background image.
        /// </summary>
        public string BackgroundImage
        {
            get
            {
                // Falls back to the shared home-view background when the connection has no image
                // of its own.
                return BackgroundImageManager.GetConnectionImage(Connection) ?? BackgroundImageManager.BackgroundImage;
            }
        }

        /// <summary>
        ///     Called when the background image changed.
        /// </summary>
        public void OnBackgroundImageChanged()
        {
            RaisePropertiesChanged(nameof(BackgroundImage));
        }

        /// <summary>
        ///     Icon in the center of the connection (cloud or server if the connection is not established).
        /// </summary>
        public string IconName
        {
            get
            {
                return Connection.IsCloudConnection ? "Cloud" : "Server";
            }
        }

        /// <summary>
        ///     Service used to communicate with ScanMe.
        /// </summary>
        public MelnoTec.SME.GUI.ISMEHelperService HelperService => Parent?.HelperService;

        /// <summary>
        ///     Parent window.
        /// </summary>
        public IParentWindow ParentWindow => Parent.ParentWindow;

        /// <summary>
        ///     Associated DMS connection.
        /// </summary>
        public SystemConnection Connection { get; }

        /// <summary>
        ///     Connection command.
        /// </summary>
        public DelegateCommand ConnectCommand { get; }

        /// <summary>
        ///     Task that is loading the current menu items for the main menu.
        /// </summary>
        public Task LoadingTask { get; private set; }

        /// <summary>
        ///     Reload the root item cache.
        /// </summary>
        private async Task LoadRootItems()
        {
            // Guard against overlapping loads: a running LoadingTask is awaited instead of
            // starting a second fill, and the caller's new LoadingTask completes along with it. A
            // null LoadingTask counts as completed, which is the case for the call made from the
            // constructor.
            if (!(LoadingTask?.IsCompleted ?? true))
            {
                await LoadingTask;
                return;
            }

            // Set before any await so IsConnecting shows progress for the whole load; the finally
            // clears it on every exit, including the early return for a disconnected connection.
            m_isLoading = true;

            try
            {
                ConnectionStatusChanged();
                // The menu is emptied before the Connected check, so a load on a disconnected
                // connection leaves an empty menu and HasMenuItems false.
                HasMenuItems = false;
                m_menuItems.Clear();

                if (!Connection.Connected)
                {
                    return;
                }

                // Wait until the plugins are finished loading
                await Connection.PluginLoadingTask;

                // Running sort index shared by the DMS block and the documentation item; each
                // plugin later gets its own value copied into localCount.
                int count = 0;

                // Plugin DMS client menu items
                var dmsMenu = await GetDMSMenuItems(Connection);
                // The lambda captures the variable count, not its current value, so each model it
                // creates takes the value count has at that moment and advances it.
                m_menuItems.AddCollection(new SaveIndexProxyCollection(dmsMenu, a => new MenuItemModel(this, a, count++, true)));

                var documentationItem = HomeViewStartModel.GetDocumentationItem();
                m_menuItems.Add(new MenuItemModel(this, documentationItem, count++, true));

                // Only plugin menus feed hasItems; the favorites block and the documentation item
                // never make HasMenuItems true.
                bool hasItems = false;
                foreach (var plugin in Connection.Plugins)
                {
                    // Copied per iteration so every item of this plugin gets the same index,
                    // whenever the proxy creates its models.
                    int localCount = count++;

                    // A failing plugin is logged and skipped so the remaining plugins still
                    // contribute their menus.
                    try
                    {
                        var collection = await plugin.Addon.MenuItems;
                        if (collection != null)
                        {
                            var pluginCollection = new SaveIndexProxyCollection(collection, a => new MenuItemModel(this, a, localCount, true));
                            m_menuItems.AddCollection(pluginCollection);
                            // An empty but non-null collection is still added to the menu, but it
                            // does not count toward HasMenuItems.
                            hasItems |= collection.Count > 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }

                count++;
                HasMenuItems = hasItems;

                // Has an effect only if ToolItems has already been built; otherwise the getter
                // builds the drop-down later.
                UpdateToolButton();
            }
            catch (Exception ex)
            {
                // Any other failure, including one from GetDMSMenuItems, is logged here, so
                // awaiting LoadingTask does not throw; the menu then holds only the
                // sub-collections added before the failure.
                Logging.WriteException(ex);
            }
            finally
            {
                m_isLoading = false;
                ConnectionStatusChanged();
            }
        }

        /// <summary>
        ///     The favorites start menu item for this connection.
        /// </summary>
        public IList MenuItems
        {
            get { return m_mergedMenu; }
        }

        /// <summary>
        ///     The selected (highlighted) item.
        /// </summary>
        public IMenuItemModel SelectedMenuItem
        {
            get { return GetProperty(() => SelectedMenuItem); }
            set { SetProperty(() => SelectedMenuItem, value); }
        }

        /// <summary>
        ///     Toolbar for a connection without mappings (Multi view)
        /// </summary>
        public ObservableCollection<object> ToolItems
        {
            get
            {
                // lock(this) stops two first reads from each building a toolbar; the collection is
                // created once and reused until Connect sets m_toolItems back to null.
                lock (this)
                {
                    if (m_toolItems == null)
                    {
                        m_toolItems = new ObservableCollection<object>();

                        m_toolButton = new ButtonModel
                        {
                            Text = null,
                            IconName = "ChevronDownOutline",
                            AlignRight = true,
                        };

                        // Fills m_advancedMenuItems before it is wrapped, so the proxy below holds
                        // the very instance that UpdateToolButton later clears and refills in
                        // place.
                        UpdateAdvancedMenuItems();

                        var buttonCollection = new CompositeCollection<object>();
                        buttonCollection.AddCollection(new DispatcherProxyCollection<object, object>(m_advancedMenuItems, a => a));
                        // Connection-specific entries come first, followed by the shared default
                        // items for this window and connection.
                        buttonCollection.AddCollection(HomeViewModel.GetDefaultMenuItems(this.ParentWindow, Connection));
                        m_toolButton.SubItems = buttonCollection;
                        // IsEnabled is fixed here from the combined count and changes afterwards
                        // only through UpdateToolButton.
                        m_toolButton.IsEnabled = m_toolButton.SubItems.Count > 0;

                        m_toolItems.Add(m_toolButton);
                    }
                }

                return m_toolItems;
            }
        }

        /// <summary>
        ///     Expiration message of the current connection.
        /// </summary>
        public string Notification
        {
            get
            {
                // Reads the raw configuration value stored under the PasswordExpirationDate name
                // and accepts only the exact year-month-day form in the invariant culture; a
                // missing configuration, a missing key or any other form gives no notice.
                if (Connection?.Configuration?.Configuration?.TryGetValue(nameof(ConnectionConfiguration.PasswordExpirationDate), out string rawdate) == true
                    && DateTime.TryParseExact(rawdate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date))
                {
                    // Example: an expiry 20 days ahead gives 20 < 29, so the message shows; 40
                    // days ahead returns null. The parsed date is midnight and DateTime.Now
                    // includes the time of day, so fractional days count.
                    if ((date - DateTime.Now).TotalDays < 4 * 7 + 1) // only show when less than 4 weeks, 1 day
                    {
                        return tr._("Your password is going to expire on {0}, please change it", date.Date.ToShortDateString());
                    }
                }

                return null;
            }
        }

        /// <summary>
        ///     Severity of the expiration message of the current connection.
        /// </summary>
        public HomeViewNotificationType NotificationType
        {
            get
            {
                // Uses the same parse as Notification, so the severity matches the message; no
                // date or an unparsable one gives Info.
                if (Connection?.Configuration?.Configuration?.TryGetValue(nameof(ConnectionConfiguration.PasswordExpirationDate), out string rawdate) == true
                    && DateTime.TryParseExact(rawdate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date))
                {
                    // Example: 10 days ahead is below 15 and gives Error; 20 days ahead gives
                    // Warning; a date already past has negative days and also gives Error.
                    if ((date - DateTime.Now).TotalDays < 2 * 7 + 1) // only red when less than 2 weeks, 1 day
                    {
                        return HomeViewNotificationType.Error;
                    }
                    else if ((date - DateTime.Now).TotalDays < 4 * 7 + 1)
                    {
                        return HomeViewNotificationType.Warning;
                    }
                }

                return HomeViewNotificationType.Info;
            }
        }

        /// <summary>
        ///     Update the sub menu of the tool button.
        /// </summary>
        private void UpdateToolButton()
        {
            // m_toolButton stays null until ToolItems is first read, so until then there is
            // nothing to refresh.
            if (m_toolButton != null)
            {
                UpdateAdvancedMenuItems();

                // A null SubItems makes the lifted comparison false, which disables the button.
                m_toolButton.IsEnabled = m_toolButton.SubItems?.Count > 0;
            }
        }

        /// <summary>
        ///     Update the sub menu.
        /// </summary>
        private void UpdateAdvancedMenuItems()
        {
            // The collection is cleared in place rather than replaced, because ToolItems wrapped
            // this exact instance; a new instance would never reach the existing button.
            if (m_advancedMenuItems == null)
            {
                m_advancedMenuItems = new ObservableCollection<object>();
            }
            else
            {
                m_advancedMenuItems.Clear();
            }

            // Connected gives disconnect, optional user management, configure and the plugin
            // actions; not connected gives at most a Remove entry.
            if (Connection.Connected)
            {
                var discButton = new ButtonModel
                {
                    Text = tr._("Disconnect"),
                };

                discButton.SetSafeCommand(ParentWindow, () => MainActions.DisconnectConnection(ParentWindow, Connection));
                m_advancedMenuItems.Add(discButton);

                // Either the user-management or the device-management permission shows the entry;
                // both checks first require a configuration.
                if ((Connection.Configuration != null && Helper.HasPermission(Connection.Configuration, DMSPermissions.USER_MANAGEMENT))
                    || (Connection.Configuration != null && Helper.HasPermission(Connection.Configuration, DMSConnection.DEVICE_MANAGEMENT)))
                {
                    var userMgrButton = new ButtonModel
                    {
                        Text = tr._("User management"),
                        IconName = "PersonOutline",
                    };

                    // Opens the configuration window at the connection's id followed by the user
                    // suffix, while the configure entry below opens it at the plain id.
                    userMgrButton.SetSafeCommand(ParentWindow, () => ConfigWindow.Show(ParentWindow, Connection?.Id + "/user"));
                    m_advancedMenuItems.Add(userMgrButton);
                }

                var configureButton = new ButtonModel
                {
                    Text = tr._("Configure connection"),
                    IconName = "SettingsOutline",
                };

                configureButton.SetSafeCommand(ParentWindow, () => ConfigWindow.Show(ParentWindow, Connection?.Id));
                m_advancedMenuItems.Add(configureButton);
                m_advancedMenuItems.Add(new BarButtonSeparator());

                // Actions from plugins
                var context = new ActionHelpers.ActionContext
                {
                    ParentWindow = ParentWindow,
                    ItemVisibility = ItemVisibility.System,
                };

                // Each plugin with at least one action gets a separator before its buttons;
                // plugins without actions add nothing.
                foreach (var plugin in Connection.Plugins)
                {
                    // Toolbar actions are fetched as well, but only the plain actions become
                    // buttons here.
                    plugin.Addon.GetActions(context, out IEnumerable<IAction> actions, out IEnumerable<IToolbarAction> toolbarActions);

                    if (actions?.Count() > 0)
                    {
                        m_advancedMenuItems.Add(new BarButtonSeparator());
                        ConvertActions(m_advancedMenuItems, actions);
                    }
                }
            }
            else if (Connection.IsCloudConnection && Helper.CustomCloudAllowed || Helper.CustomServersAllowed)
            {
                // Read-only connections never get Remove, even when the flags allow it.
                if (!Connection.ReadOnly)
                {
                    var removeButton = new ButtonModel
                    {
                        Text = tr._("Remove"),
                    };

                    removeButton.SetSafeCommand(ParentWindow, () => ConnectionManager.RemoveConnection(Connection, false));
                    m_advancedMenuItems.Add(removeButton);
                }
            }

            // Appended in every branch, so the list always ends with a separator.
            m_advancedMenuItems.Add(new BarButtonSeparator());
        }

        /// <summary>
        ///     Fill the menu items for a DMS connection.
        /// </summary>
        private void ConvertActions(ObservableCollection<object> items, IEnumerable<IAction> actions)
        {
            // Recursive: child actions become a nested SubItems collection filled by this same
            // method, so the menu depth follows the plugin's action tree.
            if (actions != null && actions.Count() > 0)
            {
                // Each non-empty list, nested lists included, opens with a separator.
                items.Add(new BarButtonSeparator());

                foreach (var action in actions)
                {
                    if (action.IsSeparator)
                    {
                        items.Add(new BarButtonSeparator());
                    }
                    else
                    {
                        var button = new ButtonModel
                        {
                            Text = action.Name,
                        };

                        if (action.HasAction)
                        {
                            // Buttons without HasAction get no command and serve only as holders
                            // for their children; the can-execute lambda reads IsEnabled on every
                            // query.
                            button.SetSafeCommand(ParentWindow, action.PerformAction, () => action.IsEnabled);
                        }

                        if (action.ChildActions != null && action.ChildActions.Count() > 0)
                        {
                            button.SubItems = new ObservableCollection<object>();
                            ConvertActions(button.SubItems, action.ChildActions);
                        }
                        items.Add(button);
                    }
                }
            }
        }

        /// <summary>
        ///     Get the menu items for a DMS connection.
        /// </summary>
        private Task<ObservableCollection<IMenuItem>> GetDMSMenuItems(SystemConnection connection)
        {
            // Drops the callbacks of the previous menu, since the items they update are replaced
            // by the ones built below; afterwards only the callbacks added in this call remain.
            m_onUpdate.Clear();
            // Root entry of the built-in menu; its main command receives a window id and passes it
            // to GetOrStartDMSWindow.
            var rootItem = new MenuItemBase("Favorites", "Favorites")
            {
                IconName = "FavoritesOutline",
                SortIndex = 1000,
                MainItemName = tr._("Open"),
                MainItemIcon = "FavoritesOutline",
                MainItemCommand = new DelegateCommand<string>(a =>
                {
                    var window = MelnoTec.Common.Singleton<WindowManager, WindowManager>.Instance.GetOrStartDMSWindow(a);
                    // Same navigate-then-activate pattern as Connect: a null result leaves the
                    // window alone, and window work goes through InvokeAsync.
                    window.GotoPath(new GotoPath { Server = connection })
                        .ContinueWith(new Action<Task<BaseItem>>(task =>
                            {
                                if (task.Result != null)
                                {
                                    window.Window.InvokeAsync(() =>
                                    {
                                        window.Window.Activate();
                                        if (window.FileViewModel != null)
                                        {
                                            window.FileViewModel.IsKeyFocussed = true;
                                        }
                                    });
                                }
                            }
                        ));
                })
            };

            var collection = new ObservableCollection<IMenuItem>();

            var createFolder = new MenuItemBase("CreateFolder", tr._("Create a new folder"))
            {
                IconName = "FolderAdd",
                Command = new DelegateCommand<string>(a =>
                {
                    var window = MelnoTec.Common.Singleton<WindowManager, WindowManager>.Instance.GetOrStartDMSWindow(a);
                    window.GotoPath(new GotoPath { Server = connection })
                        .ContinueWith(new Action<Task<BaseItem>>(task =>
                            {
                                if (task.Result != null)
                                {
                                    window.Window.InvokeAsync(() =>
                                    {
                                        // Switches to tab 1, then requests focus on the query box
                                        // through a second InvokeAsync, which is queued behind the
                                        // current dispatcher operation, so it runs after the tab
                                        // switch and activation.
                                        window.SelectedTab = 1;
                                        window.Window.Activate();
                                        window.Window.InvokeAsync(() =>
                                        {
                                            window.SearchModel.QueryBoxFocussed = true;
                                        });
                                    });
                                }
                            }
                        ));
                })
            };

            collection.Add(createFolder);

            var upload = new MenuItemBase("Upload", tr._("Upload files"))
            {
                IconName = "UploadOutline",
                Command = new DelegateCommand<string>(
                    a =>
                    {
                        var window = MelnoTec.Common.Singleton<WindowManager, WindowManager>.Instance.GetOrStartDMSWindow(a);
                        // Navigates into the favorites root with no content path and selects tab
                        // 0; the file view's key focus is set in a second InvokeAsync.
                        window.GotoPath(new GotoPath { Server = connection, StructurePath = new[] { connection.FavoritesRootItem.Id }, ContentPath = null })
                            .ContinueWith(new Action<Task<BaseItem>>(task =>
                                {
                                    if (task.Result != null)
                                    {
                                        window.Window.InvokeAsync(() =>
                                        {
                                            window.SelectedTab = 0;
                                            window.Window.Activate();
                                            window.Window.InvokeAsync(() =>
                                            {
                                                if (window.FileViewModel != null)
                                                {
                                                    window.FileViewModel.IsKeyFocussed = true;
                                                }
                                            });
                                        });
                                    }
                                }
                            ));
                    },
                    a => Helper.HasPermission(connection.Configuration, DMSConnection.UPLOAD)
                        || Helper.HasPermission(connection.Configuration, DMSConnection.UPLOAD_MASSEARCH))
            };

            // Visibility uses the same permission test as the can-execute lambda, and the
            // m_onUpdate callback recomputes it after a configuration change; either upload
            // permission is enough.
            upload.IsVisible = Helper.HasPermission(connection.Configuration, DMSConnection.UPLOAD)
                || Helper.HasPermission(connection.Configuration, DMSConnection.UPLOAD_MASSEARCH);
            m_onUpdate.Add(() =>
            {
                upload.IsVisible = Helper.HasPermission(connection.Configuration, DMSConnection.UPLOAD)
                    || Helper.HasPermission(connection.Configuration, DMSConnection.UPLOAD_MASSEARCH);
            });

            collection.Add(upload);

            var recentEditsItem = new MenuItemBase("RecentEdits", tr._("Recent edits"))
            {
                IconName = "RecentOutline",
                Command = new DelegateCommand<string>(a =>
                {
                    var window = MelnoTec.Common.Singleton<WindowManager, WindowManager>.Instance.GetOrStartDMSWindow(a);
                    window.GotoPath(new GotoPath { Server = connection, StructurePath = new[] { connection.RecentEditsRootItem.Id }, ContentPath = null })
                        .ContinueWith(new Action<Task<BaseItem>>(task =>
                            {
                                if (task.Result != null)
                                {
                                    window.Window.InvokeAsync(() =>
                                    {
                                        window.SelectedTab = 0;
                                        window.Window.Activate();
                                        window.Window.InvokeAsync(() =>
                                        {
                                            if (window.FileViewModel != null)
                                            {
                                                window.FileViewModel.IsKeyFocussed = true;
                                            }
                                        });
                                    });
                                }
                            }
                        ));
                },
                a => connection.Configuration != null && Helper.HasPermission(connection.Configuration, DMSConnection.RECENT_EDITS))
            };

            // Unlike upload and scan import, this visibility is computed once here and registers
            // no callback in m_onUpdate.
            recentEditsItem.IsVisible = connection.Configuration != null && Helper.HasPermission(connection.Configuration, DMSConnection.RECENT_EDITS);

            collection.Add(recentEditsItem);

            var scanImport = new MenuItemBase("ScanImport", tr._("Import scan"))
            {
                IconName = "ScannerOutline",
                Command = new DelegateCommand<string>(a =>
                {
                    var file = new OpenFileDialog();
                    file.Filter = tr._("BaescanTool-Export (*.zip)|*.zip");
                    // Aus einem multiples Verzeichnis kann nur ein Export auf einmal importiert werden.
                    file.Multiselect = false;
                    file.CheckFileExists = true;
                    // The import starts only after a file has been chosen; a cancelled dialog does
                    // nothing.
                    if (file.ShowDialog() == true)
                    {
                        ScanImportResult result = null;
                        var fileName = file.FileName;

                        try
                        {
                            // RunJob shows a modal progress window and runs the job; result is
                            // assigned inside the job and read after RunJob returns.
                            ProgressWrapper.RunJob(HelperService, tr._("Importing"), progress =>
                            {
                                using (var stream = System.IO.File.OpenRead(fileName))
                                {
                                    // The stream stays open for the whole import, because the
                                    // blocking wait below is inside the using block.
                                    var task = connection.ContentConnection.ScanImport(stream, null);
                                    // Progress events are forwarded to the progress window; the
                                    // third argument is the value whose key equals the name tr, or
                                    // null when there are no parameters or none matches.
                                    task.Progress += (sender, args) => progress.Progress.Status(args.Progress, args.Status, args.Parameters?.FirstOrDefault(p => p.Key == nameof(tr)).Value);
                                    // Blocking on .Result keeps the job running until the import
                                    // completes, so RunJob does not return early; a failure
                                    // arrives wrapped and reaches the catch below.
                                    result = Task.Run(async () => await task).Result;
                                }
                            }, ProgressWindow.Options.Modal);

                            // A null result, or an empty message, shows no message box.
                            var message = GetResultMessage(result);
                            if (!String.IsNullOrEmpty(message))
                            {
                                HelperService.ShowMessage(message, tr._("MelveVo Manager"), MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                            HelperService.ShowMessage(tr._("Error during import:") + ex.Unwrap().Message, tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        }
                    }
                },
                a => connection.Configuration != null && Helper.HasPermission(connection.Configuration, DMSConnection.SCAN_IMPORT))
            };

            scanImport.IsVisible = connection.Configuration != null && Helper.HasPermission(connection.Configuration, DMSConnection.SCAN_IMPORT);
            // Stored so that ServerConfigurationChanged can re-evaluate visibility against the new
            // configuration.
            m_onUpdate.Add(() => scanImport.IsVisible = connection.Configuration != null && Helper.HasPermission(connection.Configuration, DMSConnection.SCAN_IMPORT));

            collection.Add(scanImport);

            // The four actions become children of the favorites entry, which is the only entry
            // main always contains.
            rootItem.SubItems = collection;

            var main = new ObservableCollection<IMenuItem>();
            main.Add(rootItem);

            // Start-page and dashboard entries are appended only with their permissions; the
            // dashboard check reads the permission list directly instead of going through
            // Helper.HasPermission.
            if (Helper.HasPermission(connection.Configuration, DMSPermissions.START_PAGE_CONFIG))
            {
                main.Add(new InitialRequestItem(this));
            }

            if (connection.Configuration.Permissions.Contains(DMSConnection.DASHBOARD))
            {
                main.Add(new DashboardMenuItem(Parent.ParentWindow, connection));
            }

            // Everything is built synchronously, so the returned task is already complete and the
            // await in LoadRootItems continues without suspending.
            return Task.FromResult(main);
        }

        /// <summary>
        ///     Get result message for the import dialog
        /// </summary>
        /// <param name="result">result object</param>
        /// <returns>result message</returns>
        private string GetResultMessage(ScanImportResult result)
        {
            if (result == null)
            {
                return null;
            }

            // importCount sums form counts across all three groups, while invalidCount and
            // failCount count entries, not forms. Example: successful entries with counts 3 and 2
            // plus one failed entry with count 1 give importCount 6, successCount 5, failCount 1,
            // invalidCount 0.
            var importCount = result.Sucessfull.Sum(a => a.Count) + result.Invalid.Sum(a => a.Count) + result.Failed.Sum(a => a.Count);
            var successCount = result.Sucessfull.Sum(a => a.Count);
            var invalidCount = result.Invalid.Count;
            var failCount = result.Failed.Count;
            var message = new List<string>();

            // For that example, 6 differs from 5 and 5 is positive, so the partial header "5 forms
            // of 6" is chosen; without the failed entry it would be the plural all-imported header
            // for 5.
            if (successCount == 0 && importCount == 0)
            {
                message.Add(tr._("No entries were found in the import file."));
            }
            else if (importCount == successCount)
            {
                message.Add(tr.P_("{0} form was imported:", "{0} forms were imported:", importCount, importCount));
            }
            else if (successCount > 0)
            {
                message.Add(tr._("{0} forms of {1} were imported:", successCount, importCount));
            }

            // Entries are listed by name; a count of zero uses the short line, others use the
            // plural form with the count.
            if (successCount > 0)
            {
                foreach (var a in result.Sucessfull.OrderBy(a => a.Name))
                {
                    if (a.Count == 0)
                    {
                        message.Add(tr._("- {0} (from old export)", a.Name));
                    }
                    else
                    {
                        message.Add(tr.P_("- {0} form (from old export {1})", "- {0} forms (from old export {1})", a.Count, a.Count, a.Name));
                    }
                }
                // A blank line separates the success list from what follows once the lines are
                // joined with newlines.
                message.Add(String.Empty);
            }

            // Failures are listed even when no form succeeded, in which case no header line comes
            // before them.
            if (failCount > 0)
            {
                message.Add(tr._("Import Failed:"));
                foreach (var a in result.Failed.OrderBy(a => a.Name))
                {
                    if (a.Count == 0)
                    {
                        message.Add(tr._("- {0} ({1})", a.Name, a.Detail ?? String.Empty));
                    }
                    else
                    {
                        message.Add(tr.P_("- {0} form ({2}) (from old export {1})", "- {0} forms ({2}) (from old export {1})", a.Count, a.Count, a.Name, a.Detail ?? String.Empty));
                    }
                }
            }

            if (invalidCount > 0)
            {
                message.Add(tr._("Ignored:"));
                foreach (var a in result.Invalid.OrderBy(a => a.Name))
                {
                    if (a.Count == 0)
                    {
                        message.Add(tr._("- {0} ({1})", a.Name, a.Detail ?? String.Empty));
                    }
                    else
                    {
                        message.Add(tr.P_("- {0} form ({2}) (from old export {1})", "- {0} forms ({2}) (from old export {1})", a.Count, a.Count, a.Name, a.Detail ?? String.Empty));
                    }
                }
                message.Add(tr._("Problem with the n.3 forms"));
            }

            if (!message.Any())
            {
                return null;
            }

            return String.Join("\n", message);
        }

        /// <summary>
        ///     The server configuration changed, refresh the visibility of the menu items.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        private void ServerConfigurationChanged(object sender, EventArgs args)
        {
            try
            {
                // Iterates a snapshot, so a menu rebuild that clears m_onUpdate during the loop
                // does not break the enumeration; an exception in one callback skips the remaining
                // ones and is ignored.
                foreach (var update in m_onUpdate.ToArray())
                {
                    update();
                }
            }
            catch
            {
            }

            // Raised even when a callback failed, so bindings refresh HasFailMessage and the menu
            // after every configuration change.
            RaisePropertiesChanged(nameof(HasFailMessage), nameof(MenuItems));
        }
    }
}
