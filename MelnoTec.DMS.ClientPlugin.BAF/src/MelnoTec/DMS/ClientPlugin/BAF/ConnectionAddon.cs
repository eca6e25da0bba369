/*
 * Opens a host connection (MelveVoConnection) and a REST session (BAFConnection) for one add-on.
 * It exposes that add-on's menu items, configuration items, external action links and credential
 * rules to the host. The constructor starts a background task, m_initialized, that builds both
 * connections and loads menus, action links and configurations. Members that need that data
 * continue from or wait on the task. Custom notifications from the host connection later trigger
 * refreshes. Second-factor prompts are marshalled to the WPF dispatcher, and Dispose raises
 * SessionLost before releasing the connections, refresher and proxy.
 */
using MelnoTec.BAF.Connection;
using MelnoTec.BAF.Connection.ServerREST;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.ClientPlugin.API.DMS;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.BAF.ExternalActions;
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using MelnoTec.Common.WPF;
using EntryLock = MelnoTec.BAF.Connection.EntryLock;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    internal partial class ConnectionAddon : IConnectionAddon, IDisposable, ICredentialProvider
    {
        /// <summary>
        /// Keys read from the constructor's configuration dictionary; the Dictionary indexer throws
        /// KeyNotFoundException if either is absent.
        /// </summary>
        internal const string SESSION_ID = "session_id";
        internal const string BEARER_TOKEN = "bearer_token";

        /// <summary>
        /// Lock taken by AcquireLock and held until ReleaseLock; null means no lock is held.
        /// </summary>
        EntryLock m_lock = null;
        /// <summary>
        /// Handed out through RootItems; nothing in this class adds to it.
        /// </summary>
        ObservableCollection<ISystemItem> m_rootItems = new ObservableCollection<ISystemItem>();
        /// <summary>
        /// Filled by UpdateMenuItems in place, so the instance returned by MenuItems stays the same
        /// across refreshes.
        /// </summary>
        ObservableCollection<IMenuItem> m_menuItems = new ObservableCollection<IMenuItem>();
        /// <summary>
        /// Startup task; MenuItems, ConfigItems, GetConfiguration and the status items continue
        /// from it, and a few methods block on it.
        /// </summary>
        Task m_initialized;
        /// <summary>
        /// Holds the Outlook and Office action links as JSON, written by UpdateExtActions and
        /// returned live by GetConfiguration.
        /// </summary>
        Dictionary<string, string> m_configuration = new Dictionary<string, string>();
        ConfigTree m_configurationManager;
        ICredentialObject[] m_credObjects;

        /// <summary>
        /// The token and session id are read synchronously, so a missing key throws here rather
        /// than inside the startup task.
        /// </summary>
        public ConnectionAddon(string uri, string id, Dictionary<string, string> configuration)
        {
            AddonId = id;

            UtilityFunctions.PathCombine(MelveVoHolder.GetMelveVo().GetConfigPath(), Settings.ConfigPath);

            WebView2Environment = null;

            BearerToken = configuration[BEARER_TOKEN];
            SessionId = configuration[SESSION_ID];

            // Exceptions inside the task are caught and logged, so it always completes without
            // faulting; after a failure BAFConnection and EntryCountManager are null.
            m_initialized = Task.Run(() =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(AddonId))
                    {
                        // A non-blank id is tried first; if it yields no connection, the URI is
                        // used instead.
                        DMSConnection = MelveVoConnection.OpenConnectionById(MelveVoHolder.GetMelveVo(), AddonId, false);
                    }

                    if (DMSConnection == null)
                    {
                        DMSConnection = MelveVoConnection.OpenConnection(MelveVoHolder.GetMelveVo(), new Uri(uri), false);
                    }

                    DMSConnection.CustomNotification += this.DMSConnectionCustomNotification;
                    DMSConnection.ConnectionStatusChanged += this.Connection_ConnectionStatusChanged;

                    ServerURI = DMSConnection.ConnectionInfo.ConnectionUri;

                    if (!ServerURI.EndsWith("/"))
                    {
                        ServerURI += "/";
                    }

                    BAFConnection = new BAFServerRESTConnection(ServerURI, SessionId, BearerToken);
                    // Blocks the background thread until the session exists, before menus, actions
                    // and configurations are requested through it.
                    BAFConnection.InitializeSession().Wait();
                    BAFConnection.TwoFactorAuthRequired += new EventHandler<TwoFactorEventArgs>(TwoFactorAuthRequired);

                    EntryCountManager = new IndicatorRefresher(this);

                    // The refreshes are awaited here so the collections are filled before
                    // m_initialized completes; UpdateExtActions skips the host notification
                    // because the task is still running.
                    UpdateMenuItems().Wait();
                    UpdateExtActions().Wait();

                    m_configurationManager = new ConfigTree(this);

                    // The configuration tree is created first and then seeded with the initial
                    // configurations; later notifications only refresh it.
                    var configurations = BAFConnection.GetConfigurations().Result;
                    m_configurationManager.InitializeRoot(configurations);

                    // if remote is using https, create local proxy
                    if (new Uri(ServerURI).Scheme.ToLower() == "https" && !MelveVoHolder.IsFeatureEnabled())
                    {
                        // The proxy is used only for an https server when the host feature is off;
                        // RedirectURI then points at the proxy URL instead of ServerURI.
                        this.Proxy = new LocalProxy(this);
                    }
                    else
                    {
                        this.Proxy = null;
                    }
                }
                catch (Exception ex)
                {
                    // Swallows dispose errors so cleanup continues and the original exception is
                    // the one logged.
                    Action<IDisposable> dispose = a => { try { if (a != null) { a.Dispose(); } } catch { } };
                    dispose(EntryCountManager);
                    EntryCountManager = null;

                    if (BAFConnection != null)
                    {
                        // Removing a freshly created delegate works because delegate equality
                        // compares target and method.
                        BAFConnection.TwoFactorAuthRequired -= new EventHandler<TwoFactorEventArgs>(TwoFactorAuthRequired);
                    }

                    dispose(BAFConnection);
                    BAFConnection = null;

                    Logging.WriteException(ex);
                }
            });

            // Set outside the task, so link handling is available before initialization finishes.
            LinkHandler = new ILinkHandler[] { new LinkHandler(this) };
        }

        public IEnumerable<ICredentialObject> GetCredentialObjects()
        {
            return GetCredObjects(Array.Empty<string>());
        }

        public bool AcquireLock()
        {
            // Requires BAFConnection to be set by initialization; a null result leaves m_lock null
            // and returns false.
            m_lock = BAFConnection.CallSync(BAFConnection.AcquireLock, MelveVoHolder.AddonInstallId, false);

            return m_lock != null;
        }

        public void ReleaseLock()
        {
            // Releasing and then disposing, followed by clearing the field, makes a repeated call
            // a no-op.
            if (m_lock != null)
            {
                m_lock.Release();
                m_lock.Dispose();
                m_lock = null;
            }
        }

        public IEnumerable<ICredentialInfo> GetCredentialInfos()
        {
            // Empty until initialization has produced a connection with a server configuration;
            // otherwise the fixed AppManagementInfo list is returned.
            if (BAFConnection?.ServerConfiguration == null)
            {
                return Array.Empty<ICredentialInfo>();
            }

            var items = CredPermissionInfo.AppManagementInfo;

            return items;
        }

        /// <summary>
        /// Appends each element; when the target is a HashSet, duplicates are dropped silently.
        /// </summary>
        private static void CopyCollection(ICollection<string> target, ICollection<string> source)
        {
            foreach (var item in source)
            {
                target.Add(item);
            }
        }

        /// <summary>
        /// As an iterator this runs lazily: the server call happens on first enumeration, not at
        /// the call itself, and with no connection it yields nothing.
        /// </summary>
        public IEnumerable<ICredentialRule> GetCredentialRules()
        {
            if (BAFConnection == null)
            {
                yield break;
            }

            // The names of the credential infos scope which permissions the server returns; the
            // same list is sent by SetCredentialRules.
            var rules = BAFConnection.CallSync(
                BAFConnection.GetCredRules,
                MelveVoHolder.AddonInstallId,
                GetCredentialInfos().Select(a => a.Name).ToArray()
            );

            foreach (var item in rules)
            {
                // Each server rule is wrapped, and its four permission sets are copied, so callers
                // get host-side rule objects.
                var rule = new ClientPlugin.Base.Credentials.CredentialRule();

                rule.Object = new CredentialObjectAdapter(item.Object);
                CopyCollection(rule.Allowed, item.Allowed);
                CopyCollection(rule.Denied, item.Denied);
                CopyCollection(rule.InheritedAllowed, item.InheritedAllowed);
                CopyCollection(rule.InheritedDenied, item.InheritedDenied);

                yield return rule;
            }
        }

        public void SetCredentialRules(IEnumerable<ICredentialRule> rules)
        {
            var data = new List<BAFCredRule>();
            foreach (var item in rules)
            {
                // The object type is converted by numeric value between the two enum types, so
                // both must keep matching values.
                var rule = new BAFCredRule()
                {
                    Object = new BAFCredObject()
                    {
                        Id = item.Object.Id,
                        Type = (MelnoTec.BAF.Connection.CredObjectType)item.Object.Type,
                        Name = item.Object.Name,
                        Description = item.Object.Description,
                        Login = item.Object.Login,
                    },
                    Allowed = new HashSet<string>(),
                    Denied = new HashSet<string>(),
                    InheritedAllowed = new HashSet<string>(),
                    InheritedDenied = new HashSet<string>()
                };

                CopyCollection(rule.Allowed, item.Allowed);
                CopyCollection(rule.Denied, item.Denied);
                CopyCollection(rule.InheritedAllowed, item.InheritedAllowed);
                CopyCollection(rule.InheritedDenied, item.InheritedDenied);

                // A clone is stored rather than the rule just built.
                data.Add(rule.Clone());
            }

            // An empty rules sequence still calls the server, with an empty array.
            BAFConnection.CallSync(
                BAFConnection.SetCredRules,
                MelveVoHolder.AddonInstallId,
                GetCredentialInfos().Select(a => a.Name).ToArray(),
                data.ToArray()
            );
        }

        /// <summary>
        /// Credential rules are handled without inheritance for this add-on.
        /// </summary>
        public bool UseInheritance()
        {
            return false;
        }

        public string GetName()
        {
            // The plug-in's metadata name: the host finds an action link's owner by it.
            return ConnectionPlugin.PluginName;
        }

        /// <summary>
        /// Raised when the host closes the connection and again when the instance is disposed.
        /// </summary>
        public event EventHandler SessionLost;

        public event EventHandler<AppChangedEventArgs> AppStarted;
        public event EventHandler<AppChangedEventArgs> AppStopped;

        public LocalProxy Proxy { get; private set; }

        /// <summary>
        /// Always a completed task with false.
        /// </summary>
        public Task<bool> HasDatev { get { return Task.FromResult(false); } }

        public CoreWebView2Environment WebView2Environment { get; private set; }

        public IndicatorRefresher EntryCountManager { get; private set; }

        /// <summary>
        /// Only notifications whose source is the connect service are handled; other sources and
        /// unknown names are ignored.
        /// </summary>
        private void DMSConnectionCustomNotification(object sender, CustomNotificationEventArgs e)
        {
            if (e.Source == ConnectService.APP_ID)
            {
                switch (e.Name)
                {
                    case ConnectService.EVENT_MENUITEMS_CHANGED:
                        // The updates are started without being awaited, so the handler returns at
                        // once; each update logs its own exceptions.
                        UpdateMenuItems();
                        UpdateConfigItems();
                        UpdateExtActions();
                        break;

                    case ConnectService.EVENT_MENU_CHANGED:
                        UpdateMenuItems();
                        break;

                    case ConnectService.EVENT_EXTACTIONS_CHANGED:
                        UpdateExtActions();
                        break;

                    case ConnectService.EVENT_CONFIG_CHANGED:
                        UpdateConfigItems();
                        break;

                    case ConnectService.EVENT_APPOPEN:
                        {
                            // AppId is parsed from the notification data for logging; subscribers
                            // receive a second, freshly parsed instance.
                            var appId = new AppChangedEventArgs(e.Data);
                            Logging.WriteInfo($"App opened: {appId.AppId}");
                            AppStarted?.Invoke(this, new AppChangedEventArgs(e.Data));
                            break;
                        }

                    case ConnectService.EVENT_APPCLOSED:
                        {
                            // The same parsed instance is logged and passed to subscribers.
                            var appId = new AppChangedEventArgs(e.Data);
                            Logging.WriteInfo($"App closed: {appId.AppId}");
                            AppStopped?.Invoke(this, appId);
                            break;
                        }

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Merges by position: for example, with 5 current items and 3 fetched, items 0 to 2 are
        /// updated or replaced and items 3 and 4 are removed.
        /// </summary>
        private async Task UpdateMenuItems()
        {
            try
            {
                if (this.BAFConnection != null)
                {
                    var items = await this.BAFConnection.GetMenuItems();
                    if (items != null)
                    {
                        int i = 0;
                        foreach (var item in items)
                        {
                            AddOrUpdateMenuItem(item, ref i);
                        }

                        // No fetched items, or a null list, empties the collection entirely.
                        if (i == 0)
                        {
                            m_menuItems.Clear();
                        }
                        else
                        {
                            while (i < m_menuItems.Count())
                            {
                                m_menuItems.RemoveAt(i);
                            }
                        }
                    }
                    else
                    {
                        m_menuItems.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private async Task UpdateExtActions()
        {
            try
            {
                if (this.BAFConnection != null)
                {
                    // The text before the first '/' of AddonId, e.g. "x/y" gives "x", is passed to
                    // GenerateActionLink; a null AddonId throws here and is logged by the catch.
                    var splitted = this.AddonId.Split('/');
                    string ecr = null;

                    if (splitted != null)
                    {
                        ecr = splitted.FirstOrDefault();
                    }

                    var actions = await this.BAFConnection.GetExtActions();

                    List<OutlookActionLinkModel> linksOutlook = new List<OutlookActionLinkModel>();
                    List<OfficeActionLinkModel> linksOffice = new List<OfficeActionLinkModel>();

                    if (actions != null)
                    {
                        foreach (var action in actions)
                        {
                            // One action may produce both an Outlook and an Office link if its
                            // application flags cover both.
                            if (action.Application.HasFlag(ActionApplication.Outlook))
                            {
                                OutlookActionLinkModel linkModel =
                                    new OutlookActionLinkModel(action);

                                // The plug-in name is stored on the link and also passed to
                                // GenerateActionLink, so the host can find the owning plug-in.
                                linkModel.PlugInName = GetName();
                                linkModel.ActionLink =
                                    MelveVoHolder.GetMelveVo().GenerateActionLink(ecr, linkModel.LinkData, GetName());

                                linksOutlook.Add(linkModel);
                            }

                            if (action.Application.HasFlag(ActionApplication.Word) ||
                                action.Application.HasFlag(ActionApplication.Excel) ||
                                action.Application.HasFlag(ActionApplication.PowerPoint))
                            {
                                OfficeActionLinkModel linkModel =
                                    new OfficeActionLinkModel(action);

                                linkModel.PlugInName = GetName();
                                linkModel.ActionLink =
                                    MelveVoHolder.GetMelveVo().GenerateActionLink(ecr, linkModel.LinkData, GetName());

                                linksOffice.Add(linkModel);
                            }
                        }
                    }

                    // Keys are the setting prefix plus the plug-in name; an empty list serializes
                    // to "[]", so stale links are overwritten.
                    m_configuration[Settings.ConfigOutlookActions + GetName()] =
                        JsonSerializer.Serialize(linksOutlook);

                    m_configuration[Settings.ConfigOfficeActions + GetName()] =
                        JsonSerializer.Serialize(linksOffice);

                    // The host is told about the change only after startup; during the initial
                    // call from the startup task the task is still running.
                    if (m_initialized.IsCompleted)
                    {
                        MelveVoHolder.GetMelveVo().OnConfigurationChanged(ecr);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Reuses the existing item when it matches the merge group, so the object is reloaded in
        /// place rather than replaced; otherwise the slot is overwritten or appended. The caller's
        /// index always advances by one.
        /// </summary>
        private void AddOrUpdateMenuItem(MainMenuItem mmi, ref int i)
        {
            if (i < m_menuItems.Count)
            {
                if (m_menuItems[i] is ConnectionMenuItem mi && mi.MatchesMergeGroup(mmi))
                {
                    mi.LoadMenuItem(mmi);
                }
                else
                {
                    m_menuItems[i] = new ConnectionMenuItem(this, mmi);
                }
            }
            else
            {
                m_menuItems.Add(new ConnectionMenuItem(this, mmi));
            }
            i++;
        }

        /// <summary>
        /// Guards m_credObjects between ResetCredObjects and the code that fills it.
        /// </summary>
        private object m_credLockObj = new object();

        public void ResetCredObjects()
        {
            lock (m_credLockObj)
            {
                // Setting the cache to null under the shared lock object.
                m_credObjects = null;
            }
        }

        /// <summary>
        /// Requires the configuration tree from initialization; refreshes it with the latest
        /// configurations from the server.
        /// </summary>
        private async Task UpdateConfigItems()
        {
            try
            {
                if (this.BAFConnection != null)
                {
                    var configurations = await this.BAFConnection.GetConfigurations();
                    m_configurationManager.RefreshItems(configurations, false);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Raised by the REST connection; the handler fills args.Cancel and args.Code, and the
        /// raising code reads them after it returns.
        /// </summary>
        public void TwoFactorAuthRequired(object sender, TwoFactorEventArgs args)
        {
            Action process = () =>
            {
                IParentWindow parent = null;

                // Prefers the most recently listed active, non-transparent window that is not a
                // WaitWindow, and falls back to any non-minimized one.
                Window window = System.Windows.Application.Current.Windows.OfType<Window>().Reverse().
                        FirstOrDefault(a => a.IsActive && a.Background != Brushes.Transparent && !(a is WaitWindow));

                if (window == null)
                {
                    window = System.Windows.Application.Current.Windows.OfType<Window>().Reverse().
                        FirstOrDefault(a => a.WindowState != WindowState.Minimized && a.Background != Brushes.Transparent && !(a is WaitWindow));
                }

                // Climbs the Owner chain past embedded windows to a top-level one; an embedded
                // window with no owner leaves null, so the host's app window is used.
                while (window != null && window is IEmbeddedWindow iew)
                {
                    if (window is IEmbeddedWindow)
                    {
                        window = window.Owner;
                    }
                    else
                    {
                        break;
                    }
                }

                if (window != null)
                {
                    parent = new WindowParent(window);
                }

                if (parent == null)
                {
                    parent = MelveVoHolder.GetMelveVo().GetAppWindow();
                }
                // A repeat request means the previous code was rejected, so the user sees an error
                // before being asked again.
                if (!args.IsInitial)
                {
                    parent.ShowMessage(
                        tr._("Error received from Pay Server"),
                        tr._("Invalid code"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand,
                        MessageBoxResult.None
                    );
                }

                string code;
                // Cancel is set when the user declines the prompt; the code is passed on either
                // way.
                args.Cancel = !MelveVoHolder.GetMelveVo().AskForSecondFactor(parent, AddonId, out code);
                args.Code = code;
            };

            // Invoke is synchronous, so a background caller blocks until the user answers, and the
            // dialog always runs on the UI thread.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    () => TwoFactorAuthRequired(sender, args)
                );
            }
            else
            {
                process.Invoke();
            }
        }

        public string BearerToken { get; }

        public string SessionId { get; }

        public MelveVoConnection DMSConnection { get; set; }

        /// <summary>
        /// Null before initialization completes, after a failed startup and after Dispose.
        /// </summary>
        public BAFConnection BAFConnection { get; set; }

        public ObservableCollection<ISystemItem> RootItems
        {
            get
            {
                return m_rootItems;
            }
        }

        /// <summary>
        /// Continues after initialization whatever its outcome; an empty collection is returned if
        /// the configuration tree was never built.
        /// </summary>
        public Task<ObservableCollection<IConfigItem>> ConfigItems
        {
            get
            {
                return m_initialized.ContinueWith(
                    res => m_configurationManager?.GetConfigItems() ?? new ObservableCollection<IConfigItem>()
                );
            }
        }

        public Task<ObservableCollection<IMenuItem>> MenuItems
        {
            get
            {
                // Returns the live collection, which later notifications modify in place.
                return m_initialized.ContinueWith(t => m_menuItems);
            }
        }

        public IEnumerable<ILinkHandler> LinkHandler { get; private set; }

        public string ServerURI { get; private set; }

        /// <summary>
        /// The proxy URL when a local proxy exists, otherwise the server URI with its trailing
        /// slash.
        /// </summary>
        public string RedirectURI => this.Proxy?.GetProxyUrl() ?? this.ServerURI;

        /// <summary>
        /// This add-on contributes no context actions or toolbar actions.
        /// </summary>
        public void GetActions(IActionContext context, out IEnumerable<IAction> actions, out IEnumerable<IToolbarAction> toolbarActions)
        {
            actions = Array.Empty<IAction>();
            toolbarActions = Array.Empty<IToolbarAction>();
        }

        /// <summary>
        /// The live dictionary is returned, not a copy, so later action-link updates show up in it.
        /// </summary>
        public Task<IDictionary<string, string>> GetConfiguration()
        {
            return m_initialized.ContinueWith(
                res => (IDictionary<string, string>)m_configuration
            );
        }

        public IEnumerable<IConnectionNotification> GetNotifications(ref object token, out bool hasChanged)
        {
            hasChanged = false;
            return Array.Empty<IConnectionNotification>();
        }

        public Task<IEnumerable<IPluginStatusItem>> GetPluginStatusItems()
        {
            return m_initialized.ContinueWith(
                t => Array.Empty<IPluginStatusItem>() as IEnumerable<IPluginStatusItem>
            );
        }

        public IEnumerable<IPluginConfigItem> LoadPluginConfigurationItems()
        {
            // Blocks the caller until startup finishes, then reports no items.
            m_initialized.Wait();
            return Array.Empty<IPluginConfigItem>();
        }

        public IEnumerable<IPhoneLookupResult> LookupPhoneNumber(string phoneNumber)
        {
            // Waits for startup like the other blocking members; phone lookup returns no results.
            m_initialized.Wait();
            return Array.Empty<IPhoneLookupResult>();
        }

        public void ProcessLink(string param, LinkOpenType openType, IParentWindow parentWindow)
        {
        }

        public IExtAction ResolveExtAction(byte[] data)
        {
            // Wraps the raw data in an adapter bound to this connection.
            return new ExtActionAdapter(this, data);
        }

        public IFavoriteAppWindow RestoreWindow(IAppParentWindow pwin, string restoreId, string restoreParams)
        {
            return null;
        }

        public void SavePluginConfigurationItems(IEnumerable<IPluginConfigItem> items)
        {
        }

        #region IDisposable Support

        /// <summary>
        /// Set after the first Dispose(bool) call, so later calls do nothing.
        /// </summary>
        private bool disposedValue = false; 


        /// <summary>
        /// Disposing raises SessionLost before detaching from the DMS connection. The finalizer
        /// path only sets the flag and touches no managed objects. The lock is not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.SessionLost?.Invoke(this, EventArgs.Empty);

                    if (DMSConnection != null)
                    {
                        // The handlers are detached before disposing, so no further notifications
                        // or status changes reach this instance.
                        DMSConnection.CustomNotification -= DMSConnectionCustomNotification;
                        DMSConnection.ConnectionStatusChanged -= Connection_ConnectionStatusChanged;
                        DMSConnection.Dispose();
                        DMSConnection = null;
                    }

                    EntryCountManager?.Dispose();
                    EntryCountManager = null;
                    BAFConnection?.Dispose();
                    BAFConnection = null;
                    Proxy?.Dispose();
                    Proxy = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~ConnectionAddon()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode oben in der Methode Dispose(zum Bereinigen verwalteter und nicht verwalteter Ressourcen) ein.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Only a transition to Closed raises SessionLost; other status changes are ignored.
        /// </summary>
        private void Connection_ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (DMSConnection?.Status == ConnectionStatus.Closed)
            {
                Logging.WriteInfo("Connection closed by host application");
                this.SessionLost?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Always reports that disconnecting may proceed.
        /// </summary>
        public bool Disconnecting() { return true; }

        public string AddonId { get; private set; }
    }
}
