/*
 * Edits one stored management view. UpdateData loads a view into cloned grid columns, user flags,
 * group fields and sub-models for actions, prefilters, credentials, scheduler, phone, office and
 * pivot settings. HasChanges compares that working state with the loaded view. DoSave calls
 * GetView to build a new view with change states, saves it through the element cache, and reloads
 * everything from the result with UpdateData. The view's extended configuration JSON is split on
 * load: each known section is removed and given to its sub-model, and the rest is kept as
 * free-form text. On save the sections are added back.
 */
using System;
using System.Linq;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using System.Threading.Tasks;
using MelnoTec.SME.GUI.Views;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelnoTec.DMS.ClientPlugin.API;
using System.Windows.Input;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using Newtonsoft.Json;
using System.Windows.Threading;
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Keeps the loaded view in m_view as the baseline for change detection. The editable state
    /// lives in cloned columns and bindable properties until GetView assembles a new view.
    /// </summary>
    internal class MgmtEditViewModel : MgmtEditViewModelBase, IConfigEditParent
    {
        /// <summary>
        /// The view as last loaded or saved. HasChanges compares against it and GetView clones it.
        /// </summary>
        private MgmtView m_view;
        /// <summary>
        /// Copy of the view config with filter, summary and group box forced on and search forced
        /// off. It becomes InitialConfig for the base and the source of ViewConfiguration.
        /// </summary>
        private ERPViewConfiguration m_initialConfig;
        /// <summary>
        /// Extended options parsed from the JSON. After ParseExtendedConfiguration it is never
        /// null, because a missing or unparsable section falls back to a new instance.
        /// </summary>
        private ExtViewOptions m_extOptions;
        private IEnumerable<MgmtDialog> m_dialogs;
        private MgmtViewGroupItem m_treeItem;
        /// <summary>
        /// Caches Table.IsDashboardTable; null means not read yet. UpdateData resets it to null so
        /// the next read reflects the new table.
        /// </summary>
        private bool? m_isDasboardTable;

        /// <summary>
        /// CredModel must exist before UpdateData runs, because UpdateData calls
        /// CredModel.SetCredRules. The commands are created only after the data is loaded.
        /// </summary>
        public MgmtEditViewModel(Dispatcher dispatcher, MgmtCache elementCache, MgmtView view, MgmtTableWrapperBase table, IEnumerable<MgmtDialog> dialogs, MgmtViewGroupItem treeItem) : base(dispatcher, elementCache)
        {
            m_treeItem = treeItem;
            CredModel = new CredEditModel(Addon, CredPermissionInfo.ViewGroupInfo(Addon.ERPConnection), false);
            CredModel.WithInheritance = false;
            CredModel.VirtualGroups = true;
            CredModel.IsEditable = !view.IsReadOnly;
            // Runs each time a picker model is requested. It takes the first application the cache
            // returns for view.ApplicationId, so ApplicationId must have a value and the cache
            // must return at least one application, or Value and First throw.
            CredModel.CreateEntityPickerModel = () =>
            {
                var app = elementCache.GetMgmtApplications(new[] { view.ApplicationId.Value }).First();
                return new EntityPickerModel()
                {
                    CredObjects = app.VirtualGroups?.Select(a => new MgmtVirtualGroupCredentialObjectWrapper(app, a)).ToArray()
                };
            };

            UpdateData(view, table, dialogs);

            SaveCommand = new DelegateCommand(DoSave, CanSave);
            RevertCommand = new DelegateCommand(DoRevert, CanRevert);

            SelectIconCommand = new DelegateCommand<MouseButtonEventArgs>(DoSelectIcon);

            // Weak subscription, so the cache does not keep this model alive. Dispose removes it
            // explicitly.
            WeakEventManager<MgmtCache, EventArgs<MgmtView>>.AddHandler(elementCache, nameof(MgmtCache.ViewUserConfigurationChanged), ViewUserConfigurationChanged);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                WeakEventManager<MgmtCache, EventArgs<MgmtView>>.RemoveHandler(ElementCache, nameof(MgmtCache.ViewUserConfigurationChanged), ViewUserConfigurationChanged);
            }
        }

        /// <summary>
        /// Reacts only to the view being edited, matched by Id, and only when a pivot model exists.
        /// </summary>
        private void ViewUserConfigurationChanged(object sender, EventArgs<MgmtView> e)
        {
            if (e.Data.Id == m_view.Id)
            {
                if (PivotViewsModel != null)
                {
                    PivotViewsModel.UserConfigurationChanged(e.Data.UserConfiguration);
                }
            }
        }

        public override bool IsGridReadOnly => IsScheduler;
        
        public string Id => m_view?.Id.ToString();

        public override ERPDataInfo DataInfo => ERPDataInfo.CreateFromElementCache(this.ElementCache, ApplicationId);

        public bool AllowCredentials => true;

        public string IntName => m_view?.Name;

        public CredEditModel CredModel { get; private set; }

        public event EventHandler ColumnsChanged;

        /// <summary>
        /// The assignment inside the ?? stores the table's answer, so only the first read after
        /// UpdateData asks the table.
        /// </summary>
        public bool IsDashboardTable => m_isDasboardTable ?? (m_isDasboardTable = Table.IsDashboardTable).Value;
        
        public bool IsAnalyzeSupported => true;

        public bool IsPrefilterSupported => true;

        public MgmtViewActionsModelBase ActionModel
        {
            get { return GetValue<MgmtViewActionsModelBase>(); }
            protected set { SetValue(value); }
        }

        public MgmtPivotViewsModel PivotViewsModel
        {
            get { return GetValue<MgmtPivotViewsModel>(); }
            protected set { SetValue(value); }
        }

        public MgmtViewPrefiltersModel PrefilterModel
        {
            get { return GetValue<MgmtViewPrefiltersModel>(); }
            protected set { SetValue(value); }
        }

        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand<MouseButtonEventArgs> SelectIconCommand { get; private set; }

        public DelegateCommand RevertCommand { get; private set; }

        /// <summary>
        /// Free-form extended JSON as loaded, after the known sections are stripped. HasChanges
        /// compares it with ExtConfiguration to detect edits to that part.
        /// </summary>
        private string InitExtConfiguration
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Rebuilds all editing state from a view. The constructor, Revert (with m_view) and DoSave
        /// (with the saved view) call it. Handlers on the old column collection are detached before
        /// GridColumns is replaced, so repeated calls do not stack subscriptions.
        /// </summary>
        private void UpdateData(MgmtView view, MgmtTableWrapperBase table, IEnumerable<MgmtDialog> dialogs)
        {
            // Pending column deletions belong to the previous session and are dropped.
            DeleteDict.Clear();

            m_dialogs = dialogs;
            m_view = view;

            CredModel.SetCredRules(view.Group.CredRules, true);

            m_isDasboardTable = null;

            // Cleanup eventhandlers
            if (GridColumns != null)
            {
                // Removes the weak handler and also any directly attached one, so neither fires
                // for the discarded collection.
                WeakEventManager<ObservableCollection<IColumnInfo>, NotifyCollectionChangedEventArgs>.RemoveHandler(GridColumns, nameof(ObservableCollection<IColumnInfo>.CollectionChanged), Columns_CollectionChanged);
                GridColumns.CollectionChanged -= Columns_CollectionChanged;
                foreach (var col in GridColumns.OfType<ColumnInfoMgmtWrapper>())
                {
                    WeakEventManager<MgmtViewColumn, PropertyChangedEventArgs>.RemoveHandler(col.Column, nameof(MgmtViewColumn.PropertyChanged), Column_PropertyChanged);
                }
            }

            // Check for order by columns
            if (m_view.Columns.Length > 0)
            {
                // If no column has a sort order, the first is set to ascending. For example, A, B
                // and C all None makes A Asc. This writes to m_view itself, not to a clone.
                if (m_view.Columns.All(a => a.SortOrder == SortOrder.None))
                {
                    m_view.Columns[0].SortOrder = SortOrder.Asc;
                }
            }

            // Phone-info columns are left out, because PhoneConfigModel handles them. Each
            // remaining column is cloned, so grid edits do not reach m_view until GetView. idx
            // counts the filtered columns only.
            GridColumns = new ObservableCollection<IColumnInfo>(m_view.Columns
                .Where(a => !MgmtEditPhoneConfigModel.IsPhoneInfo(a))
                .Select((c, idx) => new ColumnInfoMgmtWrapper(Addon, m_view.ViewConfig, c.Clone(Addon.ERPConnection), idx)));

            UpdateTable(table);

            WeakEventManager<ObservableCollection<IColumnInfo>, NotifyCollectionChangedEventArgs>.AddHandler(GridColumns, nameof(ObservableCollection<IColumnInfo>.CollectionChanged), Columns_CollectionChanged);
            foreach (var col in GridColumns.OfType<ColumnInfoMgmtWrapper>())
            {
                WeakEventManager<MgmtViewColumn, PropertyChangedEventArgs>.AddHandler(col.Column, nameof(MgmtViewColumn.PropertyChanged), Column_PropertyChanged);
            }

            // Upgrades m_view.ViewConfig before its flags are copied into the user properties and
            // before it is cloned into m_initialConfig.
            ViewConverter.UpgradeViewConfiguration(m_view.ViewConfig);

            // The user-facing flags start from the stored values. HasChanges compares them back
            // against m_view.ViewConfig.
            UserShowSumRow = m_view.ViewConfig.ShowSummary;
            UserAllowFilter = m_view.ViewConfig.AllowFilter;
            UserAllowSearch = m_view.ViewConfig.AllowSearch;
            UserAllowGrouping = m_view.ViewConfig.ShowGroupBox;

            // The grid baseline always has filter, summary and group box on and search off. The
            // stored choices are kept in the user properties and written back in GetView.
            m_initialConfig = m_view.ViewConfig.Clone(Addon.ERPConnection);
            m_initialConfig.AllowFilter = true;
            m_initialConfig.AllowSearch = false;
            m_initialConfig.ShowSummary = true;
            m_initialConfig.ShowGroupBox = true;

            ViewConfiguration = ViewConverter.CreateViewConfiguration(m_initialConfig, GridColumns);
            PushViewConfiguration();
            

            // Sets IsScheduler and the scheduler, phone, office and pivot models. SetImage below
            // depends on IsScheduler.
            ParseExtendedConfiguration(view);

            ActionModel = new MgmtViewActionsModel(this, view, table, true, IsDashboardTable);

            if (IsPrefilterSupported)
            {
                PrefilterModel = new MgmtViewPrefiltersModel(null, this, view, table, this.IsReadOnly);
            }

            // Raised explicitly so bindings re-read the value even when SetValue saw no change.
            RaisePropertyChanged(nameof(InitExtConfiguration));

            InvokeResetColumnList();

            IsHidden = view.Group.IsHidden;
            AvailableExpression = view.Group.AvailableExpression;
            GroupName = view.Group.DisplayName;

            // A missing database filter becomes an empty string, matching the null-coalesced
            // comparisons in HasChanges and GetView.
            ExtFilter = view.ViewConfig.DatabaseFilter ?? string.Empty;
            ViewIconName = view.Group.IconName;
            // Cleared after all assignments, so loading itself does not leave the model marked
            // changed.
            HasChanged = false;
            SetImage();
        }

        /// <summary>
        /// Each RemoveUnusedColumns-free section call to RemovePropertyFromJson returns one section
        /// and removes it from initJson through ref. What remains after all calls becomes
        /// ExtConfiguration.
        /// </summary>
        private void ParseExtendedConfiguration(MgmtView view)
        {
            // Read Json Extended Configuration
            string initJson = view.ViewConfig.ExtendedConfiguration;

            var json = Helper.RemovePropertyFromJson(ConfigurationKeys.CONFIG_SCHEDULER, ref initJson);

            SchedulerInformation deserializedProduct = null;
            // A missing or malformed scheduler section leaves deserializedProduct null. The
            // exception is logged and the view is treated as a non-scheduler view.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    deserializedProduct = JsonConvert.DeserializeObject<SchedulerInformation>(json);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }

            if (deserializedProduct != null)
            {
                this.SchedulerModel = new MgmtEditSchedulerInformationModel(this, deserializedProduct);
                IsScheduler = true;
            }
            else
            {
                SchedulerModel = null;
                IsScheduler = false;
            }

            // A non-scheduler view that has tab 0 selected is moved to tab 1.
            if (SelectedTabIndex == 0 && !IsScheduler)
            {
                SelectedTabIndex = 1;
            }

            // Phone Config
            if (!IsScheduler)
            {
                // Only non-scheduler views strip the phone section. For scheduler views it stays
                // in initJson and so ends up in the free-form ExtConfiguration. The model gets the
                // first phone-info column, or null if there is none.
                PhoneConfigModel = new MgmtEditPhoneConfigModel(this.Table,
                    Helper.RemovePropertyFromJson(ConfigurationKeys.CONFIG_PHONE_INFOS, ref initJson),
                        m_view.Columns.FirstOrDefault(a => MgmtEditPhoneConfigModel.IsPhoneInfo(a)));
            }

            // The Outlook and Office sections are both removed and passed to one model.
            OfficeModel = new OfficeConfigurationModel(ElementCache, view,
                Helper.RemovePropertyFromJson(ConfigurationKeys.CONFIG_OUTLOOK, ref initJson),
                Helper.RemovePropertyFromJson(ConfigurationKeys.CONFIG_OFFICE, ref initJson));

            // Pivot views
            if (IsAnalyzeSupported)
            {
                PivotViewsModel = new MgmtPivotViewsModel(this, Helper.RemovePropertyFromJson(ConfigurationKeys.CONFIG_PIVOT_VIEWS, ref initJson), m_view.UserConfiguration);
            }

            // Extended options fall back to defaults when missing or unparsable. HasChanges and
            // GetView can then read m_extOptions without a null check.
            string extConfigJson = Helper.RemovePropertyFromJson(ConfigurationKeys.CONFIG_EXTENDED_OPTIONS, ref initJson);
            if (!string.IsNullOrEmpty(extConfigJson))
            {
                try
                {
                    m_extOptions = JsonConvert.DeserializeObject<ExtViewOptions>(extConfigJson);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            if (m_extOptions == null)
            {
                m_extOptions = new ExtViewOptions();
            }
            AutoExpandAllGroups = m_extOptions.AutoexpandGroups;

            // Both start equal, so the free-form JSON counts as unchanged until the user edits
            // ExtConfiguration.
            InitExtConfiguration = ExtConfiguration = initJson;
        }

        /// <summary>
        /// Ignores changes before IsLoaded and changes to TempState. Any other column property
        /// change raises a notification on this model.
        /// </summary>
        private void Column_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsLoaded && e.PropertyName != "TempState")
            {
                RaisePropertyChanged();
            }
        }

        public MgmtEditSchedulerInformationModel SchedulerModel
        {
            get { return GetValue<MgmtEditSchedulerInformationModel>(); }
            set { SetValue(value); }
        }

        public MgmtEditPhoneConfigModel PhoneConfigModel
        {
            get { return GetValue<MgmtEditPhoneConfigModel>(); }
            set { SetValue(value); }
        }

        public string ExtConfiguration
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool IsHidden
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string AvailableExpression
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string ViewIconName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string IconName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Computed from GroupName and the table name, which is why the GroupName setter also
        /// raises Name.
        /// </summary>
        public string Name => tr._("{0}: ({1})", GroupName, m_view.Group.TableName);
        public string GroupName
        {
            get { return GetValue<string>(); }
            set
            {
                // SetValue returns true only when the value actually changed, so Name is raised
                // only then.
                if (SetValue(value))
                {
                    this.RaisePropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// A custom icon wins, with "_sm" appended when read-only; for example "orders" becomes
        /// "orders_sm". Otherwise a built-in icon is chosen by scheduler and read-only state.
        /// </summary>
        private void SetImage()
        {
            if (!string.IsNullOrEmpty(ViewIconName))
            {
                var icon = ViewIconName;
                if (IsReadOnly)
                {
                    icon += "_sm";
                }
                this.IconName = icon;
            }
            else
            {
                if (this.IsScheduler)
                {
                    if (this.m_view.IsReadOnly)
                    {
                        this.IconName = "icon_mgmt_schedule_view_readonly_sm";
                    }
                    else
                    {
                        this.IconName = "icon_mgmt_schedule_view_sm";
                    }
                }
                else
                {
                    if (this.m_view.IsReadOnly)
                    {
                        IconName = "icon_mgmt_view_readonly_column_size_sm";
                    }
                    else
                    {
                        IconName = "icon_mgmt_view_column_size_sm";
                    }
                }
            }
        }
        /// <summary>
        /// Adding, removing or moving grid columns marks the model as changed.
        /// </summary>
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HasChanged = true;
        }
        
        public int ApplicationId => Table.ApplicationId;

        public override bool IsReadOnly => m_view.IsReadOnly;

        public int SelectedTabIndex
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        private bool CanRevert() => HasChanges;

        private void DoRevert()
        {
            UpdateData(m_view, Table, m_dialogs);
        }

        /// <summary>
        /// An invalid scheduler blocks saving even when there are changes. Without a scheduler,
        /// null?.IsValid == false is false, so only HasChanges decides.
        /// </summary>
        private bool CanSave()
        {
            if (SchedulerModel?.IsValid == false)
            {
                return false;
            }

            return HasChanges;
        }

        /// <summary>
        /// Stops silently if RemoveUnknownUsers returns false. Any exception from building, saving
        /// or reloading is logged and shown to the user.
        /// </summary>
        private void DoSave()
        {
            try
            {
                if (!CredModel.RemoveUnknownUsers())
                {
                    return;
                }

                CredModel.WarnIfUnusedCredObject();

                var view = GetView();
                var status = new WaitWindowStatus();
                status.WaitMessage = tr._("Saving changes, please wait...");

                // view is reassigned inside the task. The lines after WaitWindow.Show use whatever
                // view holds once Show returns.
                var saveTask = Task.Run(async () =>
                {
                    view = await this.ElementCache.SaveView(view, new WaitWindowProgressModel(status, this.HelperService));
                });

                WaitWindow.Show(status, saveTask, this.HelperService);

                // Reloads from the saved view, so the new view becomes the baseline and HasChanges
                // goes back to false.
                UpdateData(view, Table, m_dialogs);
                m_treeItem.SetViewGroup(view.Group);

                Addon.OnViewChanged(view.Id);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("An error occurred while saving the view configuration: {0}", ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Same filter as the grid columns in UpdateData, so the base compares like with like.
        /// </summary>
        protected override MgmtViewColumn[] InitialColumns => this.m_view.Columns.Where(a => !MgmtEditPhoneConfigModel.IsPhoneInfo(a)).ToArray();
        protected override ERPViewConfiguration InitialConfig => m_initialConfig;

        /// <summary>
        /// Clones m_view and overlays the current editing state, marking changed parts with
        /// MgmtChangeState. It has side effects: RemoveUnusedColumns may shrink GridColumns and
        /// fill DeleteDict.
        /// </summary>
        private MgmtView GetView()
        {
            var view = m_view.Clone(this.Addon.ERPConnection);

            if (ActionModel != null)
            {
                view.Actions = ActionModel.GetActions().ToArray();
            }

            if (PrefilterModel != null)
            {
                view.Prefilters = PrefilterModel.GetFilters().ToArray();
            }

            RemoveUnusedColumns();
            // Ordered by visible index and cloned again, so setting State below does not touch the
            // grid's copies.
            var columns = GridColumns.OfType<ColumnInfoMgmtWrapper>().OrderBy(a => a.ColumnState.VisibleIndex).Select(gc => gc.Column.Clone(Addon.ERPConnection)).ToList();

            foreach (var c in columns)
            {
                // A field name already present in the stored view means Update, otherwise Insert.
                // For example, stored A and B with grid A and C gives A Update and C Insert.
                if (view.Columns.Any(a => a.FieldName == c.FieldName))
                {
                    c.State = MgmtChangeState.Update;
                }
                else
                {
                    c.State = MgmtChangeState.Insert;
                }
            }

            // Deletions are sent only for a view that already exists. A view still in Insert state
            // has nothing stored to delete.
            if (m_view.State != MgmtChangeState.Insert)
            {
                foreach (var bdc in DeleteDict.Values.Select(a => a.Column))
                {
                    bdc.State = MgmtChangeState.Delete;
                    columns.Add(bdc);
                }
            }

            // Phone Config
            var phoneConfig = PhoneConfigModel?.GetColumn();
            // The phone column, kept out of the grid, is appended after the grid columns.
            if (phoneConfig != null)
            {
                columns.Add(phoneConfig);
            }

            // Each group field that differs from the clone is copied over and flags the group for
            // update.
            if (view.Group.IsHidden != IsHidden)
            {
                view.Group.IsHidden = this.IsHidden;
                view.Group.State = MgmtChangeState.Update;
            }

            if (view.Group.AvailableExpression != AvailableExpression)
            {
                view.Group.AvailableExpression = this.AvailableExpression;
                view.Group.State = MgmtChangeState.Update;
            }

            if (view.Group.DisplayName != this.GroupName)
            {
                view.Group.DisplayName = this.GroupName;
                view.Group.State = MgmtChangeState.Update;
            }

            if (view.Group.IconName != ViewIconName)
            {
                view.Group.IconName = ViewIconName;
                view.Group.State = MgmtChangeState.Update;
            }

            if (CredModel.HasChanges)
            {
                view.Group.State = MgmtChangeState.Update;
                view.Group.CredRules = CredModel.GetCredRules();
            }

            // Fill View Config
            PullGridConfiguration();
            // Grid state is pulled into ViewConfiguration before cloning. The user flags then
            // overwrite the baseline values forced in UpdateData.
            view.ViewConfig = this.ViewConfiguration.Configuration.Clone(this.Addon.ERPConnection);

            view.ViewConfig.AllowFilter = UserAllowFilter;
            view.ViewConfig.AllowSearch = UserAllowSearch;
            view.ViewConfig.ShowGroupBox = UserAllowGrouping;
            view.ViewConfig.ShowSummary = UserShowSumRow;
            if ((view.ViewConfig.DatabaseFilter ?? string.Empty) != this.ExtFilter)
            {
                view.ViewConfig.DatabaseFilter = this.ExtFilter;
            }

            // Sections stripped in ParseExtendedConfiguration are added back to the free-form JSON
            // in this order: scheduler, phone, Outlook, Office, pivot views, extended options.
            var extConfig = this.ExtConfiguration;
            if (SchedulerModel != null)
            {
                var scheduler = SchedulerModel.GetInfo();
                extConfig = Helper.AddPropertyToJson(extConfig, ConfigurationKeys.CONFIG_SCHEDULER, scheduler);
            }
            if (PhoneConfigModel != null)
            {
                var phoneConfigModel = PhoneConfigModel.GetConfig();
                extConfig = Helper.AddPropertyToJson(extConfig, ConfigurationKeys.CONFIG_PHONE_INFOS, phoneConfigModel);
            }
            if (this.OfficeModel != null)
            {
                var officeConfig = this.OfficeModel.GetConfig(true);
                extConfig = Helper.AddPropertyToJson(extConfig, ConfigurationKeys.CONFIG_OUTLOOK, officeConfig.Outlook);
                extConfig = Helper.AddPropertyToJson(extConfig, ConfigurationKeys.CONFIG_OFFICE, officeConfig.Office);
            }
            if (this.PivotViewsModel != null)
            {
                var analyzeConfig = this.PivotViewsModel.GetConfig();
                extConfig = Helper.AddPropertyToJson(extConfig, ConfigurationKeys.CONFIG_PIVOT_VIEWS, analyzeConfig);
            }
            if (m_extOptions != null)
            {
                var extOptions = m_extOptions.Clone();
                extOptions.AutoexpandGroups = AutoExpandAllGroups;
                extConfig = Helper.AddPropertyToJson(extConfig, ConfigurationKeys.CONFIG_EXTENDED_OPTIONS, extOptions);
            }
            
            view.Columns = columns.ToArray();
            view.ViewConfig.ExtendedConfiguration = extConfig;

            // Flagged as updated only when HasChanges holds. Otherwise the view keeps the state it
            // was cloned with.
            if (this.HasChanges)
            {
                view.State = MgmtChangeState.Update;
            }

            return view;
        }

        /// <summary>
        /// Acts only for scheduler views. Every grid column not named by SchedulerModel.GetColumns
        /// is removed, except Blob and Clob columns and columns already marked Delete. For example,
        /// grid A, B, C with scheduler columns [A] removes B and C.
        /// </summary>
        public void RemoveUnusedColumns()
        {
            if (SchedulerModel != null)
            {
                List<string> usedColumnPaths = SchedulerModel.GetColumns();
                List<ColumnInfoMgmtWrapper> unusedColumnPaths = new List<ColumnInfoMgmtWrapper>();
                // Collected first, because removing from GridColumns while enumerating it would
                // throw.
                foreach (var c in GridColumns.OfType<ColumnInfoMgmtWrapper>())
                {
                    if (c.Column.TableColumn == null || (c.Column.TableColumn.Type != ERPDataType.Blob && c.Column.TableColumn.Type != ERPDataType.Clob))
                    {
                        if (!usedColumnPaths.Any(a => a == c.Column.FieldName) && c.Column.State != MgmtChangeState.Delete)
                        {
                            unusedColumnPaths.Add(c);
                        }
                    }
                }
                foreach (var uc in unusedColumnPaths)
                {
                    string path = string.Join(".", new[] { uc.ColumnPath });
                    GridColumns.Remove(uc);
                    // Newly inserted columns are simply dropped. Stored ones go into DeleteDict so
                    // GetView emits a delete for them.
                    if (uc.Column.State != MgmtChangeState.Insert)
                    {
                        DeleteDict[path] = uc;
                    }
                }
            }
        }


        public bool IsScheduler
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public OfficeConfigurationModel OfficeModel { get; private set; }

        /// <summary>
        /// Returns at the first difference found: user flags, auto-expand, credentials, sub-models,
        /// group fields and free-form JSON, database filter, actions, prefilters and pivots.
        /// Anything else is left to the base comparison.
        /// </summary>
        public override bool HasChanges
        {
            get
            {
                if (this.UserAllowFilter != m_view.ViewConfig.AllowFilter)
                    return true;
                if (this.UserAllowGrouping != m_view.ViewConfig.ShowGroupBox)
                    return true;
                if (this.UserAllowSearch != m_view.ViewConfig.AllowSearch)
                    return true;
                if (this.UserShowSumRow != m_view.ViewConfig.ShowSummary)
                    return true;

                // m_extOptions is set by ParseExtendedConfiguration, so this read expects
                // UpdateData to have run.
                if (AutoExpandAllGroups != m_extOptions.AutoexpandGroups)
                {
                    return true;
                }
                if (this.CredModel.HasChanges)
                {
                    return true;
                }

                if (this.SchedulerModel?.HasChanged == true)
                    return true;

                if (this.PhoneConfigModel?.HasChanges == true)
                    return true;

                if (this.OfficeModel?.HasChanges == true)
                    return true;

                // Group fields and free-form JSON are compared with the loaded view, not with the
                // values GetView writes.
                if (m_view.Group.DisplayName != GroupName ||
                    InitExtConfiguration != ExtConfiguration ||
                    m_view.Group.AvailableExpression != AvailableExpression ||
                    m_view.Group.IsHidden != IsHidden ||
                    m_view.Group.IconName != ViewIconName) return true;

                // Both sides are null-coalesced, so a null filter and an empty filter count as
                // equal.
                if ((this.ExtFilter ?? string.Empty) != (this.InitialConfig.DatabaseFilter ?? string.Empty))
                    return true;

                if (ActionModel?.HasChanges == true)
                    return true;

                if (PrefilterModel?.HasChanges == true)
                    return true;

                if (PivotViewsModel?.HasChanges == true)
                {
                    return true;
                }

                return base.HasChanges;
            }
        }

        public IParentWindow ParentWindow
        {
            get { return m_treeItem.Model.HelperService; }
        }

        /// <summary>
        /// Only a left-button press opens the dialog. Name and icon are taken over only when the
        /// dialog returns true, and SetImage then refreshes IconName.
        /// </summary>
        private void DoSelectIcon(MouseButtonEventArgs args)
        {
            if (args == null)
                return;
            if (args.ButtonState == MouseButtonState.Pressed && args.ChangedButton == MouseButton.Left)
            {
                var view = new IconNameSelection();
                var model = new IconNameSelectionModel(this.ViewIconName, view, true);
                model.WithNameEditor = true;
                model.Name = GroupName;
                view.DataContext = model;
                if (this.m_treeItem.Model.HelperService.HostDialog(view) == true)
                {
                    GroupName = model.Name;
                    this.ViewIconName = model.SelectedIconName;
                    this.SetImage();
                }
            }
        }
        /// <summary>
        /// Delegates to the tree item's model for this view's ApplicationId.
        /// </summary>
        public ERPDataInfo GetDataInfo(bool allowFieldsInExpression)
        {
            return m_treeItem.Model.GetDataInfo(ApplicationId);
        }
    }

}
