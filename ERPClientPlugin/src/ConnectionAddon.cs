using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Data.Filtering;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions;
using MelnoTec.DMS.ClientPlugin.ERP.Debugging.Models;
using MelnoTec.DMS.ClientPlugin.ERP.ExternalActions;
using MelnoTec.DMS.ClientPlugin.ERP.SystemItems;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Connection.ServerREST;
using CredObjectType = MelnoTec.DMS.App.Connect.CredObjectType;
using EntryLock = MelnoTec.ERP.Connection.EntryLock;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The ERP add-on of one DMS connection: opens the ERP session on the connection's server
    /// (session id and token from the add-on configuration), and holds what the tree items, list
    /// screens, dialogs and scripts of the connection share - the ERP connection, the caches, the
    /// locks, the custom criteria functions and the tree's root item.
    /// </summary>
    internal class ConnectionAddon : IConnectionAddon
    {
        internal const string SESSION_ID = "session_id";
        internal const string BEARER_TOKEN = "bearer_token";

        private static readonly CredObjectType[] CredObjectTypes = { CredObjectType.User, CredObjectType.Group, CredObjectType.SpecialGroup };

        private readonly Task m_initialized;
        private readonly ObservableCollection<ISystemItem> m_rootItems = new ObservableCollection<ISystemItem>();
        private readonly object m_credLockObj = new object();
        private ICredentialObject[] m_credObjects;
        private ERPLockHelper m_lockHelper;

        public ConnectionAddon(string uri, string id, Dictionary<string, string> configuration)
        {
            AddonId = id;
            configuration.TryGetValue(SESSION_ID, out string sessionId);
            configuration.TryGetValue(BEARER_TOKEN, out string token);

            LinkHandler = new ILinkHandler[] { new ERPLinkHandler(this) };
            RootItem = new RootItem(this);
            m_rootItems.Add(RootItem);

            // The session is opened on a pool thread so the host is not held up; the root item
            // waits for it and shows a failed load when it does not come up.
            m_initialized = Task.Run(() =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(AddonId))
                        Connection = MelveVoConnection.OpenConnectionById(Helper.MelveVo, AddonId, false);
                    if (Connection == null)
                        Connection = MelveVoConnection.OpenConnection(Helper.MelveVo, new Uri(uri), false);
                    Connection.ConnectionStatusChanged += ConnectionStatusChanged;

                    ERPConnection = new ERPServerRESTConnection(new ERPRESTConnectionInfo(Connection, sessionId, token));
                    ERPConnection.InitializeSession();

                    m_lockHelper = new ERPLockHelper(this);
                    DataCache = new TableDataCache(this);
                    TranslationCache = new TranslationCache(this);
                    EntryCountManager = new EntryCountManager(this);
                    ActionManager = new ActionManager(this);
                    InitCustomFunctions();

                    RootItem.Initialize();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    RootItem.SetInitialized();
                }
            });
        }

        public string AddonId { get; }

        public MelveVoConnection Connection { get; private set; }

        /// <summary>
        /// The DMS connection the add-on belongs to (the same as Connection).
        /// </summary>
        public MelveVoConnection DmsConnection => Connection;

        public ERPConnection ERPConnection { get; private set; }

        public RootItem RootItem { get; }

        public TableDataCache DataCache { get; private set; }

        public TranslationCache TranslationCache { get; private set; }

        public EntryCountManager EntryCountManager { get; private set; }

        public ActionManager ActionManager { get; private set; }

        public IGridSettings GridSettings { get; } = new GlobalGridSettings();

        /// <summary>
        /// The debug window that is open for this connection, if any; client scripts write their
        /// messages to it.
        /// </summary>
        public DebugWindowModel Debug { get; set; }

        /// <summary>
        /// Functions offered in criteria and expressions (current user, its groups and roles,
        /// formatting).
        /// </summary>
        public CustomFunctionCollection CustomFunctions { get; } = new CustomFunctionCollection();

        /// <summary>
        /// Functions that a grid filter may name ("$CurrentUserName", ...), replaced by their values
        /// before the filter is applied.
        /// </summary>
        public Dictionary<string, IERPCustomFunction> CustomFilterFunctions { get; } = new Dictionary<string, IERPCustomFunction>();

        /// <summary>
        /// Functions offered in file name expressions of document fields.
        /// </summary>
        public CustomFunctionCollection CustomFileFunctions { get; } = new CustomFunctionCollection();

        public List<string> UserGroups { get; } = new List<string>();

        /// <summary>
        /// Raised when the DMS connection is lost or the add-on is closed: its windows close.
        /// </summary>
        public event EventHandler SessionLost;

        /// <summary>
        /// Raised with a view's id when its structure was changed by the designer.
        /// </summary>
        public event EventHandler<int> ViewChanged;

        public void OnViewChanged(int viewId)
        {
            ViewChanged?.Invoke(this, viewId);
        }

        public string GetName()
        {
            return ConnectionPlugin.PluginName;
        }

        public EntryLock AcquireEntityLock(int refId, int sourceId, string lockGroupId, bool noExceptions, params int[] ids)
        {
            return m_lockHelper.AcquireEntityLock(refId, sourceId, lockGroupId, noExceptions, ids);
        }

        public bool IsEntityLocked(int sourceId, int id)
        {
            return m_lockHelper.IsEntityLocked(sourceId, id);
        }

        /// <summary>
        /// The users and groups of the DMS connection, read once and kept until ResetCredObjects,
        /// followed by the members of the given virtual groups (read on each call).
        /// </summary>
        public IEnumerable<ICredentialObject> GetCredObjects(params string[] virtualGroupIds)
        {
            ICredentialObject[] all;
            lock (m_credLockObj)
            {
                if (m_credObjects == null)
                    m_credObjects = Wrap(Connection.GetCredObjects(null, CredObjectTypes));
                all = m_credObjects;
            }
            return all.Concat((virtualGroupIds ?? Array.Empty<string>()).SelectMany(id => Wrap(Connection.GetCredObjects(id, CredObjectTypes)))).ToArray();
        }

        public void ResetCredObjects()
        {
            lock (m_credLockObj)
            {
                m_credObjects = null;
            }
        }

        private static ICredentialObject[] Wrap(CredObject[] objects)
        {
            return (objects ?? Array.Empty<CredObject>()).Select(o => (ICredentialObject)new DMSCredentialObjectWrapper(o)).ToArray();
        }

        /// <summary>
        /// The current user's groups come from the DMS user management (where the user may read
        /// it); the user functions work with what could be read.
        /// </summary>
        private void InitCustomFunctions()
        {
            var groupUsers = new Dictionary<string, List<string>>();
            var groupGroups = new Dictionary<string, List<string>>();
            try
            {
                var users = Connection.GetAllUser().ToDictionary(u => u.Id, u => u.Name);
                var groups = Connection.GetAllGroups();
                var groupNames = groups.ToDictionary(g => g.Id, g => g.Name);
                foreach (var g in groups)
                {
                    groupUsers[g.Name] = (g.ChildUsers ?? Array.Empty<string>()).Select(u => users.TryGetValue(u, out var n) ? n : u).ToList();
                    groupGroups[g.Name] = (g.ChildGroups ?? Array.Empty<string>()).Select(c => groupNames.TryGetValue(c, out var n) ? n : c).ToList();
                }
                UserGroups.AddRange(groupUsers.Where(g => g.Value.Contains(Connection.UserName, StringComparer.OrdinalIgnoreCase)).Select(g => g.Key));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            var userFunctions = new IERPCustomFunction[]
            {
                new CurrentUserName(Connection.UserName),
                new CurrentUserDisplayName(Connection.UserDisplayName),
                new CurrentUserGroups(UserGroups),
            };
            foreach (var f in userFunctions)
                CustomFilterFunctions[f.Name] = f;

            CustomFunctions.AddRange(userFunctions.Cast<ICustomFunctionOperator>());
            CustomFunctions.Add(new IsInGroup(UserGroups));
            CustomFunctions.Add(new IsInRole(new List<string>()));
            CustomFunctions.Add(new IsUserInGroup(groupUsers));
            CustomFunctions.Add(new IsGroupInGroup(groupGroups));
            CustomFunctions.Add(new IsUserInRole(new Dictionary<string, List<string>>()));
            CustomFunctions.Add(new IsGroupInRole(new Dictionary<string, List<string>>()));
            CustomFunctions.Add(new AllConcat());
            CustomFunctions.Add(new FormatDate());
            CustomFunctions.Add(new FormatDec());

            CustomFileFunctions.Add(new FilenameFunction());
            CustomFileFunctions.Add(new ExtensionFunction());
            CustomFileFunctions.AddRange(CustomFunctions);
        }

        private void ConnectionStatusChanged(object sender, EventArgs e)
        {
            if (Connection.Status != ConnectionStatus.Connected)
                SessionLost?.Invoke(this, EventArgs.Empty);
        }

        #region IConnectionAddon

        public ObservableCollection<ISystemItem> RootItems => m_rootItems;

        public Task<ObservableCollection<IConfigItem>> ConfigItems => m_initialized.ContinueWith(t => RootItem.ConfigManager?.ConfigItems);

        public Task<ObservableCollection<IMenuItem>> MenuItems => m_initialized.ContinueWith(t => RootItem.MenuItems);

        /// <summary>
        /// The plug-in has no actions of its own on DMS items.
        /// </summary>
        public void GetActions(IActionContext context, out IEnumerable<IAction> actions, out IEnumerable<IToolbarAction> toolbarActions)
        {
            actions = Enumerable.Empty<IAction>();
            toolbarActions = Enumerable.Empty<IToolbarAction>();
        }

        /// <summary>
        /// The plug-in has no notifications of its own.
        /// </summary>
        public IEnumerable<IConnectionNotification> GetNotifications(ref object token, out bool hasChanged)
        {
            hasChanged = false;
            return Enumerable.Empty<IConnectionNotification>();
        }

        public IExtAction ResolveExtAction(byte[] data)
        {
            m_initialized.Wait();
            return ActionManager.ResolveExtAction(data);
        }

        /// <summary>
        /// The records of the views set up for phone look-up (RootItem.PhoneLookupViews) whose phone
        /// number columns hold the number, each offered with a link that opens it and described by
        /// the view's info expression.
        /// </summary>
        public IEnumerable<IPhoneLookupResult> LookupPhoneNumber(string phoneNumber)
        {
            m_initialized.Wait();
            var results = new List<IPhoneLookupResult>();
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return results;

            Tuple<string, ERPView>[] views;
            lock (RootItem.PhoneLookupViews)
                views = RootItem.PhoneLookupViews.ToArray();
            foreach (var (name, view) in views)
            {
                try
                {
                    var config = view.Info.Configuration.ExtendedConfiguration.ToJObject().SelectToken(ConfigurationKeys.CONFIG_PHONE_INFOS).ToObject<PhoneConfig>();
                    var phoneColumns = view.Info.ViewColumns.Where(c => c.DataType == ERPDataType.PhoneNo).Select(c => (CriteriaOperator)new FunctionOperator(FunctionOperatorType.Contains, new OperandProperty(c.FieldName), new OperandValue(phoneNumber)));
                    var info = string.IsNullOrEmpty(config.InfoExpression) ? null : CriteriaOperator.Parse(config.InfoExpression);
                    foreach (var row in ERPConnection.GetViewQuerable(view.Info, view.Actions.ViewRef).GetFilteredDataService(CriteriaOperator.Or(phoneColumns)).ToArray())
                    {
                        var text = ReferenceEquals(info, null) ? null
                            : CustomCriteriaCompilerCore.Compile(CriteriaCompilerDescriptor.Get(row.GetType(), null), new CriteriaCompilerAuxSettings { AdditionalFunctions = CustomFunctions }, info).Compile().DynamicInvoke(row);
                        results.Add(new PhoneLookupResult
                        {
                            ResultGroup = name,
                            DisplayText = text?.ToString() ?? name,
                            Actions = new IActionLink[] { new ActionLink { DisplayName = tr._("Open"), Link = LinkHelper.CreateItemLink(this, view.Id, row.__Id, null), IsDefault = true } },
                        });
                    }
                }
                catch (Exception ex)
                {
                    // A view that cannot be searched is left out; the others still answer.
                    Logging.WriteException(ex);
                }
            }
            return results;
        }

        public IEnumerable<ILinkHandler> LinkHandler { get; }

        public bool Disconnecting()
        {
            return true;
        }

        public void ProcessLink(string param, LinkOpenType openType, IParentWindow parentWindow)
        {
            m_initialized.Wait();
            LinkHelper.ProcessLink(this, param, openType, parentWindow);
        }

        /// <summary>
        /// Opens a window again that was kept as a favourite: a list screen ("VIEW" followed by the
        /// view group's id, as LinkHelper and ViewWindowModel write it), a menu entry's window (its
        /// item's RestoreId: "Menu-" for the main entries, "SubMenuItem_" for their entries) or a
        /// list screen's analysis ("ERPPivot_" view id ["_" layout id], TableViewModel).
        /// </summary>
        public IFavoriteAppWindow RestoreWindow(IAppParentWindow pwin, string restoreId, string restoreParams)
        {
            m_initialized.Wait();
            if (restoreId != null && (restoreId.StartsWith("Menu-") || restoreId.StartsWith("SubMenuItem_")))
            {
                var mainItems = RootItem.MenuItems.OfType<MainMenuItem>().ToArray();
                var main = mainItems.FirstOrDefault(m => m.RestoreId == restoreId);
                if (main != null)
                    return main.CreateWindow(pwin, true);
                return mainItems.SelectMany(m => m.SubItems.OfType<SubMenuItem>()).FirstOrDefault(s => s.RestoreId == restoreId)?.RestoreWindow(pwin);
            }
            if (restoreId != null && restoreId.StartsWith("ERPPivot_"))
            {
                var parts = restoreId.Substring("ERPPivot_".Length).Split(new[] { '_' }, 2);
                var view = int.TryParse(parts[0], out int viewId) ? ERPConnection.GetViews(viewId).FirstOrDefault() : null;
                if (view == null)
                    return null;
                var stateId = parts.Length > 1 ? parts[1] : null;
                return Pivot.Views.PivotViewWindow.CreatePivotViewWindow(this, view.ApplicationId, view.Id, new Pivot.Models.PivotWindowParams
                {
                    DisplayName = restoreParams,
                    RestoreId = restoreId,
                    RestoreParam = restoreParams,
                    LoadLastConfig = stateId == null,
                    SaveConfig = true,
                    StateId = stateId
                }, pwin).AppWindow;
            }
            if (restoreId == null || !restoreId.StartsWith("VIEW") || !int.TryParse(restoreId.Substring(4), out int groupId))
                return null;
            var group = ERPConnection.GetViewGroups(groupId).FirstOrDefault();
            if (group?.ViewId == null)
                return null;
            var window = Dialogs.ViewWindow.CreateViewWindow(this, group.ApplicationId, group.ViewId.Value, new Models.ViewWindowParams
            {
                DisplayName = group.DisplayName,
                IconName = group.IconName,
                RestoreId = restoreId,
                RestoreParam = restoreParams,
            }, pwin);
            return window.AppWindow;
        }

        public IEnumerable<IPluginConfigItem> LoadPluginConfigurationItems()
        {
            return Enumerable.Empty<IPluginConfigItem>();
        }

        public void SavePluginConfigurationItems(IEnumerable<IPluginConfigItem> items)
        {
        }

        public Task<IEnumerable<IPluginStatusItem>> GetPluginStatusItems()
        {
            return Task.FromResult(Enumerable.Empty<IPluginStatusItem>());
        }

        public Task<IDictionary<string, string>> GetConfiguration()
        {
            return m_initialized.ContinueWith(t => (IDictionary<string, string>)RootItem.Configuration);
        }

        public Task<bool> HasDatev => m_initialized.ContinueWith(t => RootItem.HasDatevAction());

        public void Dispose()
        {
            SessionLost?.Invoke(this, EventArgs.Empty);
            if (Connection != null)
                Connection.ConnectionStatusChanged -= ConnectionStatusChanged;
            EntryCountManager?.Dispose();
            DataCache?.Dispose();
            ERPConnection?.Dispose();
        }

        #endregion
    }
}
