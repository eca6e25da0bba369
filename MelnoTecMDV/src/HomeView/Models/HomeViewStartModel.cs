/*
 * Builds and maintains the home page's start menu: a fixed list of top-level entries whose cloud,
 * server and database groups each hold one ConnectionMenuItem per known connection, kept in
 * FolderViewComparer order. The menu is built lazily on the first read of MenuItems, under a lock
 * on this instance, and handed to the view through a SaveIndexProxyCollection that wraps each
 * entry in a MenuItemModel. Static events subscribed in the constructor add or remove connection
 * entries once the menu exists, and are ignored before that. UpdateVisibility decides which
 * placeholder entries show, from each group's connections and Helper's permission flags. Close
 * detaches the static handlers.
 */
using TorroNix.Collections;
using TorroNix.Config;
using TorroNix.FileView.Models;
using TorroNix.HomeView.Models;
using TorroNix.Models;
using TorroNix.Properties;
using TorroNix.Views;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using DevExpress.Data.Extensions;
using DevExpress.Data.Helpers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Bars;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TorroNix.HomeView.Models
{
    /// <summary>
    /// Start content of the home view, with no highlight colour and no notification text.
    /// </summary>
    class HomeViewStartModel : ViewModelBase, IHomeViewContent
    {
        /// <summary>
        /// Top-level entries in display order. It stays null until MenuItems is first read, so the
        /// event handlers and UpdateVisibility return early while it is null.
        /// </summary>
        private ObservableCollection<IMenuItem> m_menuItems;
        /// <summary>
        /// Wrapper returned to the view. MenuItems also checks it for null to tell whether the menu
        /// has been built yet.
        /// </summary>
        private ProxyCollection<MenuItemModel, IMenuItem> m_proxyCollection;

        /// <summary>
        /// Placeholder shown instead of the cloud group while that group lists no connection; see
        /// UpdateVisibility.
        /// </summary>
        private MenuItemBase m_initialCloudItem;
        /// <summary>
        /// Sub-items of the cloud group. InitCloudsItem replaces this initial instance with the
        /// group's own list, and the root-item handlers edit whichever instance is current.
        /// </summary>
        private ObservableCollection<IMenuItem> m_cloudItems = new ObservableCollection<IMenuItem>();
        /// <summary>
        /// Group entry listing cloud connections; visible only while it holds at least one
        /// ConnectionMenuItem.
        /// </summary>
        private MenuItemBase m_cloudsItem;

        /// <summary>
        /// Placeholder shown instead of the server group while that group lists no connection.
        /// </summary>
        private MenuItemBase m_initialServerItem;
        /// <summary>
        /// Sub-items of the server group; replaced in InitServersItem in the same way as the cloud
        /// list.
        /// </summary>
        private ObservableCollection<IMenuItem> m_serverItems = new ObservableCollection<IMenuItem>();
        private MenuItemBase m_serversItem;

        /// <summary>
        /// Create and Open entries placed inside the database group itself; both are hidden once a
        /// database connection is listed.
        /// </summary>
        private MenuItemBase m_initialRepoOpenItem;
        private MenuItemBase m_initialRepoCreateItem;
        /// <summary>
        /// Sub-items of the database group. The list starts with the two initial entries above, so
        /// checks look for ConnectionMenuItem entries instead of using Count.
        /// </summary>
        private ObservableCollection<IMenuItem> m_repoItems = new ObservableCollection<IMenuItem>();
        /// <summary>
        /// Database group entry. It stays null when Helper.PACAllowed is false, and
        /// UpdateVisibility then skips all database handling, including the two initial entries,
        /// which are also null.
        /// </summary>
        private MenuItemBase m_reposItem;

        /// <summary>
        /// Built lazily by ToolItems; null means it has not been built yet.
        /// </summary>
        private ObservableCollection<object> m_toolItems = null;
        private ButtonModel m_toolButton;

        /// <summary>
        /// The static events keep a reference to this instance until Close removes the handlers.
        /// The handlers do nothing until MenuItems has built the menu.
        /// </summary>
        public HomeViewStartModel(HomeViewModel parent)
        {
            Parent = parent;
            SystemConnection.RootItemAdded += SystemConnectionRootItemAdded;
            SystemConnection.RootItemRemoved += SystemConnectionRootItemRemoved;
            ConnectionManager.GlobalSettingsConnectionChanged += GlobalSettingsConnectionChanged;
            Helper.ConfigChanged += HelperConfigChanged;
            BackgroundImageManager.BackgroundChanged += BackgroundImageChanged;
        }

        /// <summary>
        /// No notification text is ever produced, so the Info type never has a message to go with
        /// it.
        /// </summary>
        public string Notification { get => null; }
        public HomeViewNotificationType NotificationType => HomeViewNotificationType.Info;

        /// <summary>
        /// The permission flags that UpdateVisibility reads may have changed, so the placeholders
        /// are evaluated again.
        /// </summary>
        private void HelperConfigChanged(object sender, EventArgs e)
        {
            UpdateVisibility();
        }

        /// <summary>
        /// BackgroundImage is read fresh from BackgroundImageManager on every get, so a change
        /// notification is all that is needed here.
        /// </summary>
        private void GlobalSettingsConnectionChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => BackgroundImage);
        }

        /// <summary>
        /// Only a background change for the global settings connection affects this page. Changes
        /// for other connections are ignored.
        /// </summary>
        private void BackgroundImageChanged(object sender, DataEventArgs<SystemConnection> e)
        {
            if (ConnectionManager.IsGlobalSettingsConnection(e.Data))
                RaisePropertyChanged(() => BackgroundImage);
        }

        public HomeViewModel Parent { get; }
        public string Name => tr._("Homepage");
        public Color? HighlightColor => null;
        public string BackgroundImage => BackgroundImageManager.DefaultBackgroundImage;

        /// <summary>
        /// Removes every handler the constructor attached, one for one. Without this call the
        /// static events keep this model alive and keep editing its menu.
        /// </summary>
        public void Close()
        {
            SystemConnection.RootItemAdded -= SystemConnectionRootItemAdded;
            SystemConnection.RootItemRemoved -= SystemConnectionRootItemRemoved;
            ConnectionManager.GlobalSettingsConnectionChanged -= GlobalSettingsConnectionChanged;
            Helper.ConfigChanged -= HelperConfigChanged;
            BackgroundImageManager.BackgroundChanged -= BackgroundImageChanged;
        }

        /// <summary>
        /// The first read builds the menu. InitMenuItems and UpdateVisibility run under the same
        /// lock the root-item handlers take, so those handlers cannot edit the group lists
        /// mid-build. If building throws, the exception is logged and null is returned. Because
        /// m_proxyCollection is still null, the next read builds m_menuItems again from scratch.
        /// </summary>
        public IList MenuItems
        {
            get
            {
                if (m_proxyCollection == null)
                {
                    try
                    {
                        lock (this)
                        {
                            InitMenuItems();
                            UpdateVisibility();
                        }
                        // Each top-level IMenuItem is wrapped in a MenuItemModel bound to this
                        // content. The proxy is created after the lock is released, once all lists
                        // are complete.
                        m_proxyCollection = new SaveIndexProxyCollection(m_menuItems, i => new MenuItemModel(this, i));
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
                return m_proxyCollection;
            }
        }

        /// <summary>
        /// Created once under the lock and then reused: a single right-aligned gear button with no
        /// text. Its drop-down holds a Configuration entry, a separator, and then whatever
        /// HomeViewModel.GetDefaultMenuItems supplies for the parent window.
        /// </summary>
        public ObservableCollection<object> ToolItems
        {
            get
            {
                lock (this)
                {
                    if (m_toolItems == null)
                    {
                        m_toolItems = new ObservableCollection<object>();

                        m_toolButton = new ButtonModel()
                        {
                            Text = null,
                            IconName = Images.icon_gear_16,
                            AlignRight = true,
                            IsEnabled = true
                        };
                        ObservableCollection<object> toolSubItems = new ObservableCollection<object>();
                        ButtonModel configItem = new ButtonModel() { Text = tr._("Configuration"), IconName = Images.icon_config_16 };
                        configItem.SetSafeCommand(Parent.ParentWindow, () =>
                        {
                            ConfigWindow.Show(Parent.ParentWindow);
                        });
                        toolSubItems.Add(configItem);
                        toolSubItems.Add(new BarButtonSeparator());
                        // Default entries are appended after the separator in the order the
                        // enumeration yields them.
                        foreach (object item in HomeViewModel.GetDefaultMenuItems(Parent.ParentWindow))
                        {
                            toolSubItems.Add(item);
                        }
                        m_toolButton.SubItems = toolSubItems;
                        m_toolItems.Add(m_toolButton);
                    }
                }
                return m_toolItems;
            }
        }

        /// <summary>
        /// Selected top-level entry. The add and open actions below set it to null after they
        /// succeed.
        /// </summary>
        public IMenuItemModel SelectedMenuItem
        {
            get { return GetProperty(() => SelectedMenuItem); }
            set { SetProperty(() => SelectedMenuItem, value); }
        }

        /// <summary>
        /// Routes the connection to the cloud, server or database list by its kind, checked in that
        /// order, so a connection flagged as both cloud and server is treated as cloud. Only the
        /// first entry holding that exact connection object is removed. If none is found the list
        /// is unchanged, but visibility is still refreshed.
        /// </summary>
        private void SystemConnectionRootItemRemoved(object sender, DataEventArgs<BaseItem> e)
        {
            lock (this)
            {
                if (m_menuItems == null)
                    return;
                SystemConnection connection = e.Data.Connection;
                ObservableCollection<IMenuItem> items;
                if (connection.IsCloudConnection)
                    items = m_cloudItems;
                else if (connection.IsServerConnection)
                    items = m_serverItems;
                else
                    items = m_repoItems;
                int index = items.FindIndex(i => i is ConnectionMenuItem && ((ConnectionMenuItem)i).Connection == connection);
                if (index >= 0)
                    items.RemoveAt(index);
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Uses the same kind routing as the remove handler. A connection already present, matched
        /// by reference, is not added a second time.
        /// </summary>
        private void SystemConnectionRootItemAdded(object sender, DataEventArgs<BaseItem> e)
        {
            lock (this)
            {
                if (m_menuItems == null)
                    return;
                SystemConnection connection = e.Data.Connection;
                ObservableCollection<IMenuItem> items;
                if (connection.IsCloudConnection)
                    items = m_cloudItems;
                else if (connection.IsServerConnection)
                    items = m_serverItems;
                else
                    items = m_repoItems;
                int index = items.FindIndex(i => i is ConnectionMenuItem && ((ConnectionMenuItem)i).Connection == connection);
                if (index < 0)
                {
                    // Finds the first ConnectionMenuItem whose root item sorts after the new one
                    // and inserts before it, keeping start-up order. Example: with A and C listed,
                    // adding B finds C at index 1 and gives A, B, C; adding D finds nothing and
                    // appends. The type check skips the database group's Create and Open entries,
                    // so they stay in front.
                    index = items.FindIndex(i => i is ConnectionMenuItem && FolderViewComparer.StaticCompare(((ConnectionMenuItem)i).Connection.RootItem, e.Data) > 0);
                    if (index < 0)
                        items.Add(new ConnectionMenuItem(connection));
                    else
                        items.Insert(index, new ConnectionMenuItem(connection));
                }
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Each placeholder shows only when its group holds no ConnectionMenuItem and the matching
        /// Helper flag allows custom entries. Each group shows only when it holds at least one
        /// connection.
        /// </summary>
        private void UpdateVisibility()
        {
            if (m_menuItems == null)
                return;

            if (m_initialCloudItem != null)
                m_initialCloudItem.IsVisible = Helper.CustomCloudAllowed && !m_cloudItems?.Any(a => a is ConnectionMenuItem) == true;
            if (m_cloudsItem != null)
                m_cloudsItem.IsVisible = m_cloudItems?.Any(a => a is ConnectionMenuItem) == true;

            if (m_initialServerItem != null)
                m_initialServerItem.IsVisible = Helper.CustomServersAllowed && !m_serverItems?.Any(a => a is ConnectionMenuItem) == true;
            if (m_serversItem != null)
                m_serversItem.IsVisible = m_serverItems?.Any(a => a is ConnectionMenuItem) == true;

            if (m_reposItem != null)
            {
                // The group title switches between two labels depending on whether any database
                // connection is listed.
                m_reposItem.Name = m_repoItems?.Any(a => a is ConnectionMenuItem) == true ? tr._("PAC-Datenbank") : tr._("PAC");
                // This applies the same rule as the start-up check in InitRepoItem. With a
                // connection listed, both initial entries and ShowOldMenu are switched off.
                // Without one, Open shows, and Create shows only if Helper.NewPACAllowed.
                if (m_repoItems?.Any(a => a is ConnectionMenuItem) == true)
                {
                    m_initialRepoCreateItem.IsVisible = false;
                    m_initialRepoOpenItem.IsVisible = false;
                    m_reposItem.ShowOldMenu = false;
                }
                else
                {
                    m_initialRepoCreateItem.IsVisible = Helper.NewPACAllowed;
                    m_initialRepoOpenItem.IsVisible = true;
                    m_reposItem.ShowOldMenu = true;
                }
            }
        }

        /// <summary>
        /// Adds the top-level entries in a fixed order: initial request, cloud placeholder, cloud
        /// group, server placeholder, server group, database group if allowed, and help. The Init
        /// methods append to m_menuItems, so it must be assigned first. They also fill the fields
        /// that UpdateVisibility reads.
        /// </summary>
        private void InitMenuItems()
        {
            m_menuItems = new ObservableCollection<IMenuItem>();
            m_menuItems.Add(new InitialRequestItem(this));
            m_menuItems.Add(m_initialCloudItem = new InitialCloudItem(this));
            InitCloudsItem();
            m_menuItems.Add(m_initialServerItem = new InitialServerItem(this));
            InitServersItem();
            InitRepoItem();
            InitDocumentationItem();
        }

        /// <summary>
        /// Creates the cloud group and makes m_cloudItems its sub-item list, so the event handlers
        /// and UpdateVisibility share that collection. The list is then filled with the current
        /// cloud connections, sorted by root item.
        /// </summary>
        private void InitCloudsItem()
        {
            MenuItemBase item = m_cloudsItem = new MenuItemBase("Cloud", tr._("Bereits hinzugefügte Cloudverbindungen"));
            item.IconName = Images.icon_cloud_connection_16;
            item.SubItems = m_cloudItems = new ObservableCollection<IMenuItem>();
            // The group gets its add/remove popup action only when custom clouds are allowed.
            // Otherwise it just lists the connections.
            if (Helper.CustomCloudAllowed)
            {
                item.MainItemName = tr._("Start");
                item.MainItemIcon = Images.icon_add_16;
                // The command parameter is a tuple of the content and the element the popup
                // belongs to; the popup opens at the mouse position.
                item.MainItemCommand = new DelegateCommand<(IHomeViewContent, FrameworkElement)>((param) =>
                {
                    var (content, fw) = param;
                    List<ButtonModel> links = new List<ButtonModel>();

                    ButtonModel newItem = new ButtonModel()
                    {
                        Text = tr._("Add cloud"),
                        IconName = Images.icon_add_16
                    };
                    newItem.SetSafeCommand(Parent.ParentWindow, () =>
                    {
                        try
                        {
                            // A null result means no connection was added, and nothing further
                            // happens. For a returned connection, its matching entry in
                            // Parent.Servers is selected and this menu's selection cleared. If no
                            // entry matches, both selections stay as they were.
                            SystemConnection conn = MainActions.AddCloud(content.Parent.ParentWindow);
                            if (conn != null)
                            {
                                HomeViewConnectionModel connModel = Parent.Servers.FirstOrDefault(a => a.Connection == conn);
                                if (connModel != null)
                                {
                                    Parent.SelectedConnection = connModel;
                                    content.SelectedMenuItem = null;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Logging.WriteException(ex);
                            // The full exception is logged first; the message box shows only
                            // ex.Unwrap().Message.
                            Message.ErrorBox(content.Parent.ParentWindow, tr._("Error while adding cloud.\nError message:\n{0}", ex.Unwrap().Message));
                        }
                    });

                    links.Add(newItem);

                    newItem = new ButtonModel()
                    {
                        Text = tr._("Remove cloud"),
                        IconName = Images.icon_remove_16
                    };
                    newItem.SetSafeCommand(Parent.ParentWindow, () =>
                    {
                        // Only connections that are not read-only are offered for removal, sorted
                        // the same way as the menu.
                        List<SystemConnection> connections = ConnectionManager.GetCloudConnections().Where(a => !a.ReadOnly).ToList();
                        connections.Sort((a, b) => FolderViewComparer.StaticCompare(a.RootItem, b.RootItem));
                        RemoveConnectionModel model = new RemoveConnectionModel(connections);
                        model.Title = tr._("Remove cloud");
                        RemoveConnectionDialog dialog = new RemoveConnectionDialog();
                        dialog.DataContext = model;
                        // This code does not edit m_cloudItems itself; that list changes only
                        // through the root-item events.
                        Parent.ParentWindow.HostDialog(dialog);
                    });
                    // Remove is disabled when no cloud connection exists or all are read-only. The
                    // button list is rebuilt every time the popup opens, so this is re-evaluated
                    // each time.
                    newItem.IsEnabled = ConnectionManager.GetCloudConnections().Any(a => !a.ReadOnly);
                    links.Add(newItem);
                    PopupMenuInfo popupMenuInfo = new PopupMenuInfo
                    {
                        ItemTemplateSelector = new ToolbarTemplateSelector(),
                        ItemLinksSource = links,
                        Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse
                    };
                    popupMenuInfo.ShowPopup(fw);
                });
            }

            // Sorting by root item with FolderViewComparer gives the same order the add handler
            // keeps when it inserts.
            List<SystemConnection> connections = ConnectionManager.GetCloudConnections().ToList();
            connections.Sort((a, b) => FolderViewComparer.StaticCompare(a.RootItem, b.RootItem));

            foreach (SystemConnection c in connections)
                item.SubItems.Add(new ConnectionMenuItem(c));
            m_menuItems.Add(item);
        }

        /// <summary>
        /// Works like InitCloudsItem, but for server connections, using GetServers,
        /// Helper.CustomServersAllowed and m_serverItems.
        /// </summary>
        private void InitServersItem()
        {
            MenuItemBase item = m_serversItem = new MenuItemBase("Serververbindungen", tr._("Bereits hinzugefügte Serververbindungen"));
            item.IconName = Images.icon_server_connection_16;
            item.SubItems = m_serverItems = new ObservableCollection<IMenuItem>();
            if (Helper.CustomServersAllowed)
            {
                item.MainItemName = tr._("Start");
                item.MainItemIcon = Images.icon_add_16;
                item.MainItemCommand = new DelegateCommand<(IHomeViewContent, FrameworkElement)>((param) =>
                {
                    var (content, fw) = param;
                    List<ButtonModel> links = new List<ButtonModel>();

                    ButtonModel newItem = new ButtonModel()
                    {
                        Text = tr._("Add server"),
                        IconName = Images.icon_add_16
                    };
                    newItem.SetSafeCommand(Parent.ParentWindow, () =>
                    {
                        try
                        {
                            // As with clouds, a returned connection selects its entry in
                            // Parent.Servers and clears this menu's selection.
                            SystemConnection conn = MainActions.AddServer(content.Parent.ParentWindow);
                            if (conn != null)
                            {
                                HomeViewConnectionModel connModel = Parent.Servers.FirstOrDefault(a => a.Connection == conn);
                                if (connModel != null)
                                {
                                    Parent.SelectedConnection = connModel;
                                    content.SelectedMenuItem = null;
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Logging.WriteException(ex);
                            Message.ErrorBox(content.Parent.ParentWindow, tr._("Error while adding server.\nError message:\n{0}", ex.Unwrap().Message));
                        }
                    });

                    links.Add(newItem);

                    newItem = new ButtonModel()
                    {
                        Text = tr._("Remove server"),
                        IconName = Images.icon_remove_16
                    };
                    newItem.SetSafeCommand(Parent.ParentWindow, () =>
                    {
                        List<SystemConnection> connections = ConnectionManager.GetServers().Where(a => !a.ReadOnly).ToList();
                        connections.Sort((a, b) => FolderViewComparer.StaticCompare(a.RootItem, b.RootItem));
                        RemoveConnectionModel model = new RemoveConnectionModel(connections);
                        model.Title = tr._("Remove server");
                        RemoveConnectionDialog dialog = new RemoveConnectionDialog();
                        dialog.DataContext = model;
                        Parent.ParentWindow.HostDialog(dialog);
                    });
                    // Disabled when no server connection exists or all are read-only; checked
                    // again each time the popup opens.
                    newItem.IsEnabled = ConnectionManager.GetServers().Any(a => !a.ReadOnly);
                    links.Add(newItem);
                    PopupMenuInfo popupMenuInfo = new PopupMenuInfo
                    {
                        ItemTemplateSelector = new ToolbarTemplateSelector(),
                        ItemLinksSource = links,
                        Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse

                    };
                    popupMenuInfo.ShowPopup(fw);
                });
            }

            // Same root-item order as the add handler keeps.
            List<SystemConnection> connections = ConnectionManager.GetServers().ToList();
            connections.Sort((a, b) => FolderViewComparer.StaticCompare(a.RootItem, b.RootItem));
            foreach (SystemConnection c in connections)
                item.SubItems.Add(new ConnectionMenuItem(c));
            m_menuItems.Add(item);
        }


        /// <summary>
        /// When Helper.PACAllowed is false, nothing is added and the group's fields stay null.
        /// Otherwise the sub-list holds Create and Open entries first, followed by the database
        /// connections sorted by root item.
        /// </summary>
        private void InitRepoItem()
        {
            if (!Helper.PACAllowed)
                return;

            MenuItemBase repoItem = m_reposItem = new MenuItemBase("Birdstep", tr._("PAC"));
            repoItem.IconName = Images.icon_repo_connection_16;
            repoItem.SubItems = m_repoItems = new ObservableCollection<IMenuItem>();

            repoItem.MainItemName = tr._("Start");
            repoItem.MainItemIcon = Images.icon_add_16;
            // The popup holds Create (only if Helper.NewPACAllowed when it opens), then Open, then
            // Remove.
            repoItem.MainItemCommand = new DelegateCommand<(IHomeViewContent, FrameworkElement)>((param) =>
            {
                var (content, fw) = param;
                List<ButtonModel> links = new List<ButtonModel>();

                ButtonModel newItem;
                if (Helper.NewPACAllowed)
                {
                    newItem = new ButtonModel()
                    {
                        Text = tr._("Create database"),
                        IconName = Images.icon_add_16
                    };
                    newItem.SetSafeCommand(Parent.ParentWindow, () =>
                    {
                        try
                        {
                            try
                            {
                                // On success, the window model that GetOrStartDMSWindow returns
                                // for this parent window's Id is activated and sent to the new
                                // connection with GotoPath. This menu's selection is then cleared.
                                SystemConnection conn = MainActions.CreatePacFile(content.Parent.ParentWindow);
                                if (conn != null)
                                {
                                    MainWindowModel mwm = WindowManager.Instance.GetOrStartDMSWindow(content.Parent.ParentWindow.Id);
                                    mwm.Window.Activate();
                                    mwm.GotoPath(new GotoPath() { Server = conn });
                                    content.SelectedMenuItem = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteException(ex);
                                Message.ErrorBox(content.Parent.ParentWindow, tr._("Error while adding server.\nError message:\n{0}", ex.Unwrap().Message));
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Logging.WriteException(ex);
                            Message.ErrorBox(content.Parent.ParentWindow, tr._("Error while creating new PAC.\nError message:\n{0}", ex.Unwrap().Message));
                        }
                    });
                    links.Add(newItem);
                }

                newItem = new ButtonModel()
                {
                    Text = tr._("Open database"),
                    IconName = Images.icon_open_16,
                };

                newItem.SetSafeCommand(Parent.ParentWindow, () =>
                {
                    try
                    {
                        // Same follow-up as Create: activate the DMS window model, go to the
                        // opened connection, clear the selection.
                        SystemConnection conn = MainActions.OpenPacFile(content.Parent.ParentWindow);
                        if (conn != null)
                        {
                            MainWindowModel mwm = WindowManager.Instance.GetOrStartDMSWindow(content.Parent.ParentWindow.Id);
                            mwm.Window.Activate();
                            mwm.GotoPath(new GotoPath() { Server = conn });
                            content.SelectedMenuItem = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        Message.ErrorBox(content.Parent.ParentWindow, tr._("Error while opening PAC.\nError message:\n{0}", ex.Unwrap().Message));
                    }
                });
                links.Add(newItem);

                newItem = new ButtonModel()
                {
                    Text = tr._("Remove database"),
                    IconName = Images.icon_remove_16
                };
                newItem.SetSafeCommand(Parent.ParentWindow, () =>
                {
                    // Only databases that are not read-only are offered for removal, sorted like
                    // the menu.
                    List<SystemConnection> connections = ConnectionManager.GetPACS().Where(a => !a.ReadOnly).ToList();
                    connections.Sort((a, b) => FolderViewComparer.StaticCompare(a.RootItem, b.RootItem));
                    RemoveConnectionModel model = new RemoveConnectionModel(connections);
                    model.Title = tr._("Remove database");
                    RemoveConnectionDialog dialog = new RemoveConnectionDialog();
                    dialog.DataContext = model;
                    Parent.ParentWindow.HostDialog(dialog);
                });
                // Disabled when no database exists or all are read-only.
                newItem.IsEnabled = ConnectionManager.GetPACS().Any(a => !a.ReadOnly);
                links.Add(newItem);
                PopupMenuInfo popupMenuInfo = new PopupMenuInfo
                {
                    ItemTemplateSelector = new ToolbarTemplateSelector(),
                    ItemLinksSource = links,
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse
                };
                popupMenuInfo.ShowPopup(fw);
            });

            MenuItemBase item;
            // Initial entry inside the group, shown while no database is listed. Its command
            // receives the content itself rather than a tuple, so it reaches the window through
            // a.Parent.ParentWindow.
            m_initialRepoCreateItem = item = new MenuItemBase("Neue Datenbank...", tr._("Create database"));
            item.IconName = Images.icon_add_16;
            item.Command = new DelegateCommand<IHomeViewContent>(a =>
            {
                try
                {
                    try
                    {
                        SystemConnection conn = MainActions.CreatePacFile(a.Parent.ParentWindow);
                        if (conn != null)
                        {
                            MainWindowModel mwm = WindowManager.Instance.GetOrStartDMSWindow(a.Parent.ParentWindow.Id);
                            mwm.Window.Activate();
                            mwm.GotoPath(new GotoPath() { Server = conn });
                            a.SelectedMenuItem = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        Message.ErrorBox(a.Parent.ParentWindow, tr._("Error while adding server.\nError message:\n{0}", ex.Unwrap().Message));
                    }
                }
                catch (System.Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(a.Parent.ParentWindow, tr._("Error while creating new PAC.\nError message:\n{0}", ex.Unwrap().Message));
                }
            });
            repoItem.SubItems.Add(item);

            // Initial Open entry, hidden under the same rule as Create but not limited by
            // NewPACAllowed.
            m_initialRepoOpenItem = item = new MenuItemBase("Datenbank öffnen...", tr._("Open database"));
            item.IconName = Images.icon_open_16;
            item.Command = new DelegateCommand<IHomeViewContent>(a =>
            {
                try
                {
                    SystemConnection conn = MainActions.OpenPacFile(a.Parent.ParentWindow);
                    if (conn != null)
                    {
                        MainWindowModel mwm = WindowManager.Instance.GetOrStartDMSWindow(a.Parent.ParentWindow.Id);
                        mwm.Window.Activate();
                        mwm.GotoPath(new GotoPath() { Server = conn });
                        a.SelectedMenuItem = null;
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(a.Parent.ParentWindow, tr._("Error while opening PAC.\nError message:\n{0}", ex.Unwrap().Message));
                }
            });
            repoItem.SubItems.Add(item);

            List<SystemConnection> connections = ConnectionManager.GetPACS().ToList();
            connections.Sort((a, b) => FolderViewComparer.StaticCompare(a.RootItem, b.RootItem));
            // Sets the initial visibility from the connection count. UpdateVisibility later
            // applies the same rule by looking for ConnectionMenuItem entries. Example: with two
            // databases, both initial entries are hidden and ShowOldMenu is false.
            if (connections.Count > 0)
            {
                m_initialRepoCreateItem.IsVisible = false;
                m_initialRepoOpenItem.IsVisible = false;
                repoItem.ShowOldMenu = false;
            }
            else
            {
                m_initialRepoCreateItem.IsVisible = Helper.NewPACAllowed;
                m_initialRepoOpenItem.IsVisible = true;
                repoItem.ShowOldMenu = true;
            }
            // Connections are appended after the two initial entries, already sorted.
            foreach (SystemConnection c in connections)
                repoItem.SubItems.Add(new ConnectionMenuItem(c));
            m_menuItems.Add(repoItem);
        }

        private void InitDocumentationItem()
        {
            m_menuItems.Add(GetDocumentationItem());
        }

        /// <summary>
        /// Public and static, so it can be built without a start model; its commands take the
        /// parent window as parameter. It returns the help group with Documentation, Feedback and
        /// About entries, plus an UPDATE entry when update checks are enabled and an update is or
        /// becomes available.
        /// </summary>
        public static MenuItemBase GetDocumentationItem()
        {
            MenuItemBase item = new MenuItemBase("Hilfe", tr._("Öffnen der Dokumentation, Feedback senden, ..."));
            item.IconName = Images.icon_map_info_16;
            item.SubItems = new ObservableCollection<IMenuItem>();
            item.SortIndex = 2000;

            MenuItemBase child = new MenuItemBase("Dokumentation öffnen...", tr._("open documentation in browser"));
            child.IconName = Images.icon_openfile_16;
            child.Command = new DelegateCommand<IParentWindow>(a =>
            {
                try
                {
                    MainActions.ActionOpenDocumentation(a);
                }
                catch (System.Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(a, tr._("Fehler beim Öffnen der Dokumentation.\nFehler Nachricht:\n{0}", ex.Unwrap().Message));
                }
            }, (a) => Program.DocumentationLoaded);
            item.SubItems.Add(child);

            child = new MenuItemBase("Feedback senden...", tr._("Feedback, Fehler, Anregungen, an uns senden"));
            child.IconName = Images.icon_mail_16;
            child.Command = new DelegateCommand<IParentWindow>(a =>
            {
                try
                {
                    MainActions.SendLogFiles(a);
                }
                catch (System.Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(a, tr._("Fehler beim Öffnen des Feedback Fensters.\nFehler Nachricht:\n{0}", ex.Unwrap().Message));
                }
            });
            item.SubItems.Add(child);

            child = new MenuItemBase("Über...", tr._("Zeigt eine Versionsinformation"));
            child.IconName = Images.icon_info_16;
            child.Command = new DelegateCommand<IParentWindow>(a =>
            {
                try
                {
                    MainActions.ShowAboutBox(a);
                }
                catch (System.Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(a, tr._("Fehler beim Öffnen des Über-Fensters..\nFehler Nachricht:\n{0}", ex.Unwrap().Message));
                }
            });
            item.SubItems.Add(child);

            // Skipped entirely when Helper.UpdateCheckDisabled is set, so no update entry and no
            // indicator appear.
            if (!Helper.UpdateCheckDisabled)
            {
                // Adds the UPDATE child and sets the red-star indicator on both that child and the
                // group. It assigns the captured 'child' variable, so after it runs 'child' refers
                // to the update entry.
                Action showUpdateAvailableInMenu = () =>
                {
                    child = new MenuItemBase("UPDATE!", tr._("New update is available, click to show more information."))
                    {
                        IconName = Images.red_star_16,
                        Command = new DelegateCommand<IParentWindow>(a =>
                        {
                            try
                            {
                                // Update information is shown only when the app window obtained
                                // for the caller's Id is a ParentWindowEx. A null parameter passes
                                // a null Id.
                                if (WindowManager.Instance.GetOrStartAppWindow(a?.Id) is ParentWindowEx window)
                                    UpdateHandling.Instance.ShowUpdateInformation(window);
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteException(ex);
                                Message.ErrorBox(a, tr._("Error opening new update.\nError message:\n{0}", ex.Unwrap().Message));
                            }
                        }),
                        ShowIndicator = true
                    };
                    child.IndicatorFlags |= IndicatorType.red_star;
                    item.SubItems.Add(child);

                    item.ShowIndicator = true;
                    item.IndicatorFlags |= IndicatorType.red_star;
                };

                // If a check has already finished and found an update, the entry is added
                // immediately. Otherwise a handler waits for a later change.
                if (UpdateHandling.Instance.LastUpdateCheck.HasValue && UpdateHandling.Instance.UpdateAvailable)
                {
                    showUpdateAvailableInMenu();
                }
                else
                {
                    // Declared as null first so the lambda can refer to itself when it
                    // unsubscribes.
                    PropertyChangedEventHandler propertyChangedEventHandler = null;
                    propertyChangedEventHandler = (a, b) =>
                    {
                        // '&&' binds tighter than '||', so this fires on any UpdateAvailable
                        // change, or on a LastUpdateCheck change once it has a value. The handler
                        // then unsubscribes itself, so it runs at most once, and adds the entry
                        // only if UpdateAvailable is true at that moment. Example: a check that
                        // finishes with no update removes the handler and adds nothing.
                        if (b.PropertyName == nameof(UpdateHandling.Instance.UpdateAvailable)
                            || b.PropertyName == nameof(UpdateHandling.Instance.LastUpdateCheck)
                            && UpdateHandling.Instance.LastUpdateCheck.HasValue)
                        {
                            UpdateHandling.Instance.PropertyChanged -= propertyChangedEventHandler;
                            if (UpdateHandling.Instance.UpdateAvailable)
                                showUpdateAvailableInMenu();
                        }
                    };
                    UpdateHandling.Instance.PropertyChanged += propertyChangedEventHandler;
                }
            }

            // The update entry may still be appended to item.SubItems later, from the
            // property-changed handler.
            return item;
        }
    }
}
