/*
 * RootItem is the root node of an ERP connection's item tree. It builds the ERP menu, scan
 * profiles, phone-lookup views, Office link configuration and application child items from the
 * connection. Initialize loads everything once: root properties and menu first, then applications.
 * It then subscribes to connection notifications, which re-run parts of the same refresh chain.
 * The view structure is fetched lazily and cached until a configuration-reload notification clears
 * it. A manual reset event makes ChildItems readers and WaitInitialized callers block until
 * Initialize or SetInitialized has run. RefreshMenu rebuilds the menu by position, updating
 * existing entries in place where it can.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
using MelnoTec.ERP.Connection;
using MelnoTec.Reporting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
    internal class RootItem : ERPSystemItemBase
    {
        /// <summary>
        /// Application child items, keyed "ERPApp" plus the application id. They are created in
        /// Initialize and set to null again by SetInitialized.
        /// </summary>
        LinkedCollectionSystemItem<ERPApplication, ApplicationItem> _childItems;
        /// <summary>
        /// Menu entries filled by position in RefreshMenu. Matching entries are updated in place,
        /// mismatches are replaced and surplus entries are trimmed from the end.
        /// </summary>
        private ObservableCollection<IMenuItem> _menuItems = new ObservableCollection<IMenuItem>();
        /// <summary>
        /// Direct-scan root action items built by LoadRootActions. When this is non-empty,
        /// RefreshMenu appends the no-link state entry.
        /// </summary>
        private ObservableCollection<IMenuItem> _apps = new ObservableCollection<IMenuItem>();
        private MenuItemBase _connectedState = null;
        private MenuItemBase _noLinkState = null;
        private MenuItemBase _noConnectionState = null;
        /// <summary>
        /// Replaced as a whole by RefreshConfiguration, so a reader holds either the old or the new
        /// dictionary, never a half-built one.
        /// </summary>
        private Dictionary<string, string> _configuration = new();
        /// <summary>
        /// Maps a view id to its wrapped scan profiles. LoadScanProfiles swaps in a new dictionary
        /// instead of clearing this one.
        /// </summary>
        private Dictionary<int, ERPScanProfileWrapper[]> _scanProfileDictionary = new Dictionary<int,ERPScanProfileWrapper[]>();
        /// <summary>
        /// Starts unset. It is set in Initialize's finally block and by SetInitialized, and nothing
        /// here resets it. ChildItems and WaitInitialized block on it.
        /// </summary>
        private ManualResetEvent _initialized = new ManualResetEvent(false);
        /// <summary>
        /// Becomes true only after RefreshApps has loaded applications without throwing. While it
        /// is false, a later Initialize call tries again.
        /// </summary>
        private bool _init;

        /// <summary>
        /// Pairs of an "Application - Group" label and the view whose extended configuration
        /// enables phone info. RefreshMenu rebuilds the list while holding a lock on it.
        /// </summary>
        private List<Tuple<string, ERPView>> _phoneLookupViews = new();

        /// <summary>
        /// The tree's root of an ERP connection; Initialize fills it once the session is open. The
        /// three state entries are shown at the end of the menu while the server reports its link
        /// to the ERP system as not set up, lost or established.
        /// </summary>
        public RootItem(ConnectionAddon addon) : base(addon.AddonId, "ERPRoot", "ERP")
        {
            Addon = addon;
            ConfigManager = new ConfigurationManager(addon);
            // The three state entries are created once, so RefreshStateMenuItem always places
            // these same instances in the menu.
            _noLinkState = new MenuItemBase("ERPRoot.NoLink", tr._("ERP.Menu.NoLink")) { IconName = "Warning" };
            _noConnectionState = new MenuItemBase("ERPRoot.NoConnection", tr._("ERP.Menu.NoConnection")) { IconName = "Error" };
            _connectedState = new MenuItemBase("ERPRoot.Connected", tr._("ERP.Menu.Connected")) { IconName = "Ok" };
        }

        /// <summary>
        /// Releases every thread waiting on the event and drops the child collection, so ChildItems
        /// returns null. It also sets LoadFailed.
        /// </summary>
        public void SetInitialized()
        {
            _initialized.Set();
            _childItems = null;
            RaisePropertyChanged(nameof(ChildItems));
            LoadFailed = true;
        }

        /// <summary>
        /// Stored in the per-server config under the connection's ServerUserId. The setter saves
        /// only when the value changes, then raises change notifications for all properties, which
        /// VisibleIn depends on.
        /// </summary>
        internal bool ShowRootItem
        {
            get => ConfigHelper.GetServerConfig(Addon.Connection.ServerUserId).ShowRoot;
            set
            {
                if (value != ShowRootItem)
                {
                    var conf = ConfigHelper.GetServerConfig(Addon.Connection.ServerUserId);
                    conf.ShowRoot = value;
                    ConfigHelper.SaveServerConfig(Addon.Connection.ServerUserId, conf);
                    RaisePropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Uses a check-lock-check on _init. The early returns, for example when ERPConnection is
        /// null, still reach the finally block, so waiters are released while _init stays false.
        /// </summary>
        public void Initialize()
        {
            if (_init) return;
            try
            {
                lock (this)
                {
                    if (_init) return;
                    if (Addon.ERPConnection == null) return;
                    // Must run before _childItems exists only because it does not use it.
                    // RefreshApps reads _childItems.Collection, so it has to come after the
                    // collection is created.
                    RefreshRoot(ViewStructure);
                    _childItems = new LinkedCollectionSystemItem<ERPApplication, ApplicationItem>(new List<ERPApplication>(),
                        p => "ERPApp" + p.Id, CreateChildItem, (p, s) => s.Update(p));
                    RefreshApps();
                    // Uses the same cached view structure that RefreshRoot just loaded.
                    ConfigManager.Initialize(ViewStructure);
                    // Registered through WeakEventManager, so the connection's event alone does
                    // not keep this item alive.
                    WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(Addon.ERPConnection, nameof(Addon.ERPConnection.Notifications), (_, e) =>
                    {
                        // Clearing the cache makes the ViewStructure getter fetch a fresh
                        // structure. Every refresh later in this handler then works on it. Other
                        // notification types reuse the cached structure.
                        if (e.Notifications.Any(x => ConfigurationManager.ReloadTypes.Contains(x.Type)))
                        {
                            try
                            {
                                _viewStructure = null;
                                ConfigManager.Reload(ViewStructure, false); // Refresh not possible
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteException(ex);
                            }
                        }
                        // Example: AppChange together with ViewChange sets reloadApps and
                        // reloadRoot. The ViewChange branch is skipped, but RefreshRoot also
                        // refreshes the menu.
                        bool reloadApps = false;
                        bool reloadMenu = false;
                        bool reloadRoot = false;
                        // ical also appears in the ViewChange branch, but this branch already sets
                        // all three flags.
                        if (e.Notifications.Any(p => p.Type == NotificationType.MenuChange || p.Type == NotificationType.RootPropChange || p.Type == NotificationType.ical))
                        {
                            reloadMenu = true;
                            reloadApps = true;
                            reloadRoot = true;
                        }
                        if (e.Notifications.Any(p => p.Type == NotificationType.AppChange))
                        {
                            reloadRoot = true;
                            reloadApps = true;
                        }
                        else if (e.Notifications.Any(p => p.Type == NotificationType.ViewChange || p.Type == NotificationType.ViewGroupChange ||
                                                     p.Type == NotificationType.ViewActionChange || p.Type == NotificationType.ical))
                        {
                            reloadMenu = true;
                            reloadRoot = true;
                        }
                        else if (e.Notifications.Any(p => p.Type == NotificationType.ScanProfileChange || p.Type == NotificationType.ExportProfileChange))
                            reloadRoot = true;


                        if (reloadApps)
                            RefreshApps();

                        // RefreshRoot already calls RefreshMenu, so the menu is refreshed on its
                        // own only when the root is not reloaded.
                        if (reloadRoot)
                            RefreshRoot(ViewStructure);
                        else if (reloadMenu)
                            RefreshMenu(ViewStructure);
                    });
                }
            }
            finally
            {
                _initialized.Set();
            }
        }

        ERPViewStructure _viewStructure;
        public ERPViewStructure ViewStructure
        {
            get
            {
                // Fetched on first use and kept until the notification handler sets the field back
                // to null.
                _viewStructure ??= Addon.ERPConnection.GetViewStructure();
                return _viewStructure;
            }
        }

        public bool HasDatevAction()
        {
            // True only if some view action has an export config whose type id is "DATEV". A null
            // anywhere along the path counts as false.
            return ViewStructure?.Views?.Any(v => v.Actions?.ViewActions?.Any(a => a.ExportConfig?.ExportTypeId == "DATEV") == true) == true;
        }

        public ERPRootProperties RootProps { get; private set; }
        public ConfigurationManager ConfigManager { get; private set; }

        /// <summary>
        /// RootProps is loaded first because LoadRootActions and RefreshMenu both read it.
        /// </summary>
        private void RefreshRoot(ERPViewStructure viewStructure)
        {
            if (Addon.ERPConnection == null) return;
            RootProps = Addon.ERPConnection.GetRootProperties();
            LoadRootActions();
            RefreshMenu(viewStructure);
            LoadScanProfiles(viewStructure);
        }

        /// <summary>
        /// Flattens the profiles enabled in their view and keeps the first one per Id. Example:
        /// profile 5 enabled in views 1 and 2 appears once.
        /// </summary>
        public ERPScanProfile[] GetAllScanProfiles => _scanProfileDictionary.Values.SelectMany(x => x)
            .Where(x => x.EnabledInView).Select(x => x.ScanProfile)
            .GroupBy(x => x.Id).Select(x => x.First()).ToArray();

        /// <summary>
        /// Returns null for a view id with no entry, and an empty array for a known view with no
        /// enabled profiles.
        /// </summary>
        public ERPScanProfile[] GetScanProfiles(int viewId)
        {
            if (!_scanProfileDictionary.ContainsKey(viewId)) return null;

            return _scanProfileDictionary[viewId].Where(a => a.EnabledInView).Select(a => a.ScanProfile).ToArray();
        }

        public List<Tuple<string, ERPView>> PhoneLookupViews => _phoneLookupViews;

        /// <summary>
        /// Only root actions named as the direct-scan placeholder with the ScanAction type become
        /// menu items.
        /// </summary>
        void LoadRootActions()
        {
            _apps.Clear();
            if (RootProps?.RootActions != null)
            {
                foreach (var action in RootProps.RootActions)
                {
                    if (action.ActionName == "{RootAction:DirectScan}" && action.ActionType == ERPActionType.ScanAction)
                        _apps.Add(new DirectScanActionSubMenuItem(Addon, action));
                }
            }
        }

        /// <summary>
        /// When no structure is passed, it fetches one without storing it in the cache.
        /// </summary>
        void RefreshMenu(ERPViewStructure viewStructure)
        {
            if (Addon.ERPConnection == null) return;
            try
            {
                var vs = viewStructure ?? Addon.ERPConnection.GetViewStructure();
                if (vs != null)
                {
                    lock (_phoneLookupViews)
                    {
                        _phoneLookupViews.Clear();
                        foreach (var app in vs.Applications)
                        {
                            foreach (var group in vs.ViewGroups.Where(p => p.ApplicationId == app.Id && p.ViewId.HasValue))
                            {
                                var view = vs.Views.FirstOrDefault(v => v.Id == group.ViewId);
                                if (view != null)
                                {
                                    if (!string.IsNullOrEmpty(view.Info?.Configuration?.ExtendedConfiguration))
                                    {
                                        // Reads the phone settings from the view's extended JSON
                                        // configuration. Only views whose settings say Enabled are
                                        // listed.
                                        var phoneConfig = view.Info.Configuration.ExtendedConfiguration.ToJObject().SelectToken(ConfigurationKeys.CONFIG_PHONE_INFOS);
                                        var phone = phoneConfig?.ToObject<PhoneConfig>();
                                        if (phone?.Enabled == true)
                                        {
                                            _phoneLookupViews.Add(new Tuple<string, ERPView>($"{app.DisplayName} - {group.DisplayName}", view));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Menu order is the root menu's entries, then menus of applications the root
                    // menu does not reference, then at most two state entries.
                    IERPMenu[] menu = RootProps?.Menu;
                    int countBefore = _menuItems.Count;
                    int pos = 0;
                    List<int> menus = new List<int>();
                    if (menu != null && menu.Any())
                    {
                        foreach (var m in menu)
                        {
                            if (m.Type == MenuConfigType.AppMenu)
                            {
                                if (!string.IsNullOrEmpty(m.AppName))
                                {
                                    var appMenu = vs.Applications.FirstOrDefault(i => i.Name == m.AppName);
                                    var foundAppMenu = appMenu?.Menu;
                                    if (foundAppMenu != null)
                                    {
                                        // The application is recorded even when its entry is
                                        // Hidden. This keeps the loop below from adding its menu,
                                        // so hiding removes that application's items entirely.
                                        menus.Add(appMenu.Id);
                                        if (!m.Hidden)
                                        {
                                            foreach (var appMenuItem in foundAppMenu)
                                                RefreshMenuItem(vs, appMenuItem, ref pos);
                                        }
                                    }
                                }
                            }
                            else
                                RefreshMenuItem(vs, m, ref pos);
                        }
                    }
                    // Applications not named by an AppMenu entry of the root menu are appended in
                    // structure order.
                    foreach (var app in vs.Applications)
                        if (!menus.Contains(app.Id) && app.Menu != null)
                            foreach (var menuItem in app.Menu)
                                RefreshMenuItem(vs, menuItem, ref pos);

                    if (_apps.Count > 0)
                        RefreshStateMenuItem(_noLinkState, ref pos);

                    // ConnectionLost counts by its presence alone. LinkNotEstablished and
                    // LinkEstablished count only when their value converts to true. If neither
                    // state applies, no state entry is added.
                    if (Addon.ERPConnection.ServerConfiguration.ContainsKey("ConnectionLost") ||
                        (Addon.ERPConnection.ServerConfiguration.ContainsKey("LinkNotEstablished") && UtilityFunctions.ToBool(Addon.ERPConnection.ServerConfiguration["LinkNotEstablished"])))
                        RefreshStateMenuItem(_noConnectionState, ref pos);
                    else if (Addon.ERPConnection.ServerConfiguration.ContainsKey("LinkEstablished") && UtilityFunctions.ToBool(Addon.ERPConnection.ServerConfiguration["LinkEstablished"]))
                        RefreshStateMenuItem(_connectedState, ref pos);

                    // Drops entries left over from a longer previous menu. Example: 7 entries
                    // before and pos 4 now removes indices 4 to 6.
                    if (pos == 0)
                        _menuItems.Clear();
                    else
                        while (pos < _menuItems.Count)
                            _menuItems.RemoveAt(pos);

                    // Property notifications are raised only when the count changed. In-place
                    // replacements rely on the collection's own change events.
                    if (countBefore != _menuItems.Count)
                        RaisePropertiesChanged();

                    RefreshConfiguration(vs);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Builds the Office and Outlook link lists from every view's extended configuration. They
        /// are published as two JSON strings under keys that include the addon name.
        /// </summary>
        void RefreshConfiguration(ERPViewStructure vs)
        {
            try
            {
                var lookup = new Dictionary<string, string>();
                // Takes the part of AddonId before the first '/', or the whole id when there is no
                // '/'.
                var appId = Addon.AddonId.Split('/').FirstOrDefault();
                var addonName = Addon.GetName();
                var outlookLinks = new List<OutlookActionLinkModel>();
                var officeLinks = new List<OfficeActionLinkModel>();
                foreach (var view in vs.Views)
                {
                    // A view whose configuration cannot be read or parsed is skipped silently, and
                    // the other views are still processed.
                    try
                    {
                        var extendedConfigurationJToken = view.Info.Configuration.ExtendedConfiguration
                            ?.ToJObject()
                            ?.SelectToken(ConfigurationKeys.CONFIG_OUTLOOK);
                        var extendedConfigurationJTokenOffice = view.Info.Configuration.ExtendedConfiguration
                            ?.ToJObject()
                            ?.SelectToken(ConfigurationKeys.CONFIG_OFFICE);
                        if (extendedConfigurationJToken != null || extendedConfigurationJTokenOffice != null)
                        {
                            // Either JSON section may be null. The model is built whenever at
                            // least one of them is present.
                            var model = new OfficeConfigurationModel(extendedConfigurationJToken?.ToString(), extendedConfigurationJTokenOffice?.ToString(), Addon.Connection);
                            var erpOutlookLinks =
                                model.Links.OfType<ERPOutlookActionLinkModel>();

                            var erpOfficeLinks =
                                model.Links.OfType<ERPOfficeActionLinkModel>();

                            foreach (var link in erpOutlookLinks)
                            {
                                // A failing link is logged with its message only, and the
                                // remaining links are still added.
                                try
                                {
                                    var linkAction = link.GetActionLinkModel();
                                    linkAction.PlugInName = addonName;
                                    linkAction.ActionLink = Helper.MelveVo.GenerateActionLink(appId,
                                        link.GenerateLinkData(Addon, view.Id), addonName);
                                    outlookLinks.Add(linkAction);
                                }
                                catch (Exception ex)
                                {
                                    Logging.WriteError(ex.Message);
                                }
                            }

                            foreach(var link in erpOfficeLinks)
                            {
                                try
                                {
                                    var linkAction = link.GetActionLinkModel();
                                    linkAction.PlugInName = addonName;
                                    linkAction.ActionLink = Helper.MelveVo.GenerateActionLink(appId,
                                        link.GenerateLinkData(Addon, view.Id), addonName);
                                    officeLinks.Add(linkAction);
                                }
                                catch (Exception ex)
                                {
                                    Logging.WriteError(ex.Message);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
                // The "officeLink" key holds the Outlook links and the "officeLinks" key holds the
                // Office links. Both are written to a fresh dictionary, so the keys cannot
                // collide.
                lookup.Add("officeLink" + addonName, JsonConvert.SerializeObject(outlookLinks));
                lookup.Add("officeLinks" + addonName, JsonConvert.SerializeObject(officeLinks));
                _configuration = lookup;
                // During Initialize, RefreshRoot runs before RefreshApps sets _init, so the first
                // build raises no change event.
                if(Initialized)
                    Helper.MelveVo.OnConfigurationChanged(appId);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

        }

        /// <summary>
        /// Reuses the MainMenuItem at position i when it accepts the new menu. Otherwise it
        /// replaces the entry, or appends one past the end. i always advances by one.
        /// </summary>
        private void RefreshMenuItem(ERPViewStructure viewStructure, IERPMenu menu, ref int i)
        {
            if (i < _menuItems.Count)
            {
                if (_menuItems[i] is MainMenuItem midlg && midlg.CanUpdate(viewStructure, menu))
                    midlg.Update(viewStructure, menu);
                else
                    _menuItems[i] = new MainMenuItem(Addon, viewStructure, menu, _menuItems);
            }
            else
                _menuItems.Add(new MainMenuItem(Addon, viewStructure, menu, _menuItems));
            i += 1;
        }

        /// <summary>
        /// Puts the shared state entry at position i whatever is there now, then advances i.
        /// </summary>
        private void RefreshStateMenuItem(MenuItemBase state, ref int i)
        {
            if (i < _menuItems.Count)
                _menuItems[i] = state;
            else
                _menuItems.Add(state);
            i += 1;
        }

        /// <summary>
        /// A null structure leaves the previous dictionary in place.
        /// </summary>
        private void LoadScanProfiles(ERPViewStructure viewStructure)
        {
            if (viewStructure != null)
            {
                _scanProfileDictionary = new Dictionary<int, ERPScanProfileWrapper[]>();
                // Each view's profiles share one flag, which is true when the view has a
                // direct-scan action or a direct-scan edit action.
                foreach (var view in viewStructure.Views.Where(a => a.Actions?.ScanProfiles != null && a.Actions.ScanProfiles.Any()))
                    _scanProfileDictionary.Add(view.Id, ViewActionHelper.GetScanProfiles(view.Actions).Select(a => new ERPScanProfileWrapper(a, ViewActionHelper.GetDirectScanAction(view.Actions) != null || ViewActionHelper.GetDirectScanEditAction(view.Actions) != null)).ToArray());
            }
        }

        /// <summary>
        /// Raises ChildItems only when the collection switches between empty and non-empty, not
        /// when its contents merely change.
        /// </summary>
        private void RefreshApps()
        {
            if (Addon.ERPConnection == null) return;
            try
            {
                bool isEmpty = _childItems.Collection.Count == 0;
                var apps = Addon.ERPConnection.GetApplications(null, Array.Empty<int>());
                _childItems.ChangeCollection(apps);
                _init = true;
                if (isEmpty != (_childItems.Collection.Count == 0))
                    RaisePropertyChanged(nameof(ChildItems));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private ApplicationItem CreateChildItem(ERPApplication application)
        {
            return new ApplicationItem(Addon, application, this);
        }

        /// <summary>
        /// Both branches give the same condition for All and ConnectionProperty. Every other
        /// visibility returns false.
        /// </summary>
        public override bool HasChildItems(ItemVisibility vis)
        {
            return vis == ItemVisibility.All ? _init && _childItems?.Collection.Count > 0 : vis == ItemVisibility.ConnectionProperty && _init && _childItems?.Collection.Count > 0;
        }

        public bool Initialized => _init;
        public void WaitInitialized()
        {
            _initialized.WaitOne();
        }

        public override ObservableCollection<ISystemItem> ChildItems
        {
            get
            {
                // Blocks until Initialize has finished or SetInitialized has been called.
                _initialized.WaitOne();
                var children = _init ? _childItems?.Collection : null;
                // Calls HasChildItems on the children in order until one returns false, and
                // discards the result.
                children?.All(x => x.HasChildItems(ItemVisibility.ConnectionProperty));
                return children;
            }
        }

        public ObservableCollection<IMenuItem> MenuItems => _menuItems;

        /// <summary>
        /// When the root is not set to be shown, the item is visible everywhere. When it is shown,
        /// visibility is limited to these four places.
        /// </summary>
        public override ItemVisibility VisibleIn => !ShowRootItem ? ItemVisibility.All : ItemVisibility.ConnectionProperty | ItemVisibility.ConnectionEditProperty | ItemVisibility.MainPage | ItemVisibility.MenuBarContainer;
        public Dictionary<string, string> Configuration => _configuration;
    }
}
