/*
 * Abstract WPF view model base for ERP grid views, built on the DevExpress MVVM ViewModelBase,
 * which keeps grid display state in bindable properties stored through GetValue/SetValue. Grid
 * actions such as select-by-key, focus, export and opening edit forms are forwarded to the view
 * through single-cast events, so these methods only take effect once the view has subscribed. View
 * configuration flows both ways: PullGridConfiguration asks the view for its layout and stores the
 * converted result in ViewConfiguration, whose setter copies the settings into the flag
 * properties, while PushViewConfiguration sends the stored configuration back to the view.
 * ReloadDataSource refreshes a data source and restores the selection by ID, and m_activeReload
 * and m_nextRefresh keep overlapping asynchronous reloads in sequence. Derived models supply the
 * grid-specific behaviour by overriding the virtual hooks for double-click, selection, context
 * menus, sorting and file drops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Data;
using DevExpress.Data.Async.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Data.Helpers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core.DataSources;
using DevExpress.Xpf.Core.ServerMode;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models;

internal abstract class ERPGridModelBase : ViewModelBase, IDisposable {
    #region Fields

    /// <summary>
    /// Task of the reload currently running on the asynchronous path; while it is not completed,
    /// further reload requests are deferred instead of started.
    /// </summary>
    private Task m_activeReload;

    /// <summary>
    /// Holds only the most recent deferred reload request: a newer request overwrites an older one,
    /// so several requests made during one reload collapse into a single follow-up run.
    /// </summary>
    private Action m_nextRefresh;
    #endregion

    #region Constructor
    /// <summary>
    /// The selection list starts as an empty List; filtering, per-pixel scrolling and the wait
    /// indicator start enabled, and every other bool flag starts at its default false.
    /// </summary>
    public ERPGridModelBase(ConnectionAddon addon, Dispatcher dispatcher) {
        Addon = addon;
        Dispatcher = dispatcher;
        DoubleClickCommand = new DelegateCommand<object>(DoDoubleClick);
        ResetViewCommand = new DelegateCommand(ResetView);
        SelectedItems = new List<object>();
        IsFilterEnabled = true;
        AllowPerPixelScrolling = true;
        AllowWaitIndicator = true;
    }
    #endregion

    #region Events
    /// <summary>
    /// Raised by PushViewConfiguration so the view can apply the stored configuration to the grid.
    /// </summary>
    public event EventHandler<ViewConfigurationEventArgs> RestoreViewConfiguration;
    /// <summary>
    /// Raised by PullGridConfiguration; a handler must fill the Data of the args, or the pull
    /// throws.
    /// </summary>
    public event EventHandler<ViewConfigurationEventArgs> GetGridConfiguration;

    /// <summary>
    /// Single-cast fields are invoked with a null-conditional call, so a request made before the
    /// view has subscribed does nothing.
    /// </summary>
    public SingleCastEvent<SelectByKeyEventArgs> PerformSelectByKey;
    public SingleCastEvent<SelectByKeyAsyncEventArgs> PerformSelectByKeyAsync;
    public SingleCastEvent<FocusByValueEventArgs> PerformFocusByValue;
    public SingleCastEvent PerformSelectFirstRow;

    public SingleCastEvent<EventArgs<ERPViewAction>> PerformOpenEditForm;
    public SingleCastEvent<EventArgs<ERPViewAction>> PerformEditNewRow;

    public SingleCastEvent<PerformViewExportEventArgs> PerformViewExport;

    public event EventHandler GridSelectionChanged;
    public event EventHandler ResetColumnList;
    public event EventHandler DataSourceReloaded;
    #endregion

    #region Properties
    /// <summary>
    /// Resolved from the service container on every access rather than cached; it can be null,
    /// which ReloadDataSource allows for with null-conditional access.
    /// </summary>
    private IERPGridService GridService { get => this.GetService<IERPGridService>(); }

    #region IColumnSource
    public virtual void OnGridLoaded() {}
    public virtual void OnGridUnloaded() {}

    public virtual string DisplayName => null;

    public virtual bool IsLocalMode => false;
    public virtual bool IsGridReadOnly => false;
    #endregion
    #region ContentPresenter related
    /// <summary>Should the loading indicator visible?</summary>
    public bool ShowLoading {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    /// <summary>Is a loading indicator allowed within a grid?</summary>
    public bool AllowWaitIndicator {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    #endregion

    #region misc

    private ISMEHelperService m_helperService;
    
    /// <summary>
    /// Resolved lazily under a lock on this instance, preferring parent service containers; if the
    /// lookup returns null, it is tried again on the next access.
    /// </summary>
    public ISMEHelperService HelperService {
        get {
            lock (this) {
                if (m_helperService == null) {
                    m_helperService = this.GetService<ISMEHelperService>(ServiceSearchMode.PreferParents);
                }
                return m_helperService;
            }
        }
    }

    public Dispatcher Dispatcher { get; private set; }
    /// <summary>
    /// Null whenever Addon is null.
    /// </summary>
    public MelveVoConnection DMSConnection => Addon?.Connection;
    public ConnectionAddon Addon { get; private set; }

    public virtual bool ShowPreview {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    #endregion

    #region GridColumns
    /// <summary>
    /// Bindable column list; the setter also sets a default sort when a new list arrives.
    /// </summary>
    public ObservableCollection<IColumnInfo> GridColumns {
        get { return GetValue<ObservableCollection<IColumnInfo>>(); }
        set {
            // SetValue returns false when the same list is assigned again, so the default sort
            // below runs only for a new, non-null list.
            if (SetValue(value) && value != null) {
                var anySorted = value.Any(a => a.ColumnState.SortOrder != ColumnSortOrder.None);
                // Makes sure the grid starts sorted: with three columns all set to None, the first
                // column becomes Ascending and the other two stay None. An empty list is left
                // unsorted.
                if (!anySorted) {
                    var firstColumn = value.FirstOrDefault();
                    if (firstColumn != null) {
                        firstColumn.ColumnState.SortOrder = ColumnSortOrder.Ascending;
                    }
                }
            }
        }
    }

    public virtual void DoSort(object a, object b, CustomColumnSortEventArgs e) {}
    #endregion

    #region Copy
    public virtual IEnumerable<ContextMenuAction> CopyCellCommands => null;

    public virtual IEnumerable<ContextMenuAction> CopyCommands => null;
    #endregion
    #region convenience methods
    protected void InvokeResetColumnList() {
        ResetColumnList?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    #region GridSettings;

    /// <summary>
    /// Reads the settings from Addon and ignores assignments, unless a derived model overrides the
    /// property.
    /// </summary>
    public virtual IGridSettings GridSettings { get => Addon.GridSettings; set {} }

    #endregion
    #region ViewConfiguration

    #region Summary
    /// <summary>Should the sum rows visible?</summary>
    public virtual bool ShowSumRow {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    #endregion
    #region GroupBox
    /// <summary>Should the grouping panel visible?</summary>
    public virtual bool AllowGrouping {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    #endregion
    #region AutoExpandGroup
    /// <summary>Should the groups be expanded by default?</summary>
    public virtual bool AutoExpandAllGroups {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    #endregion
    #region ShowCheckboxSelector
    /// <summary>Should the selection checkboxes be visible to the user?</summary>
    public virtual bool ShowCheckboxSelector {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    #endregion
    #region AllowPerPixelScrolling
    /// <summary>Allow per pixel scrolling rather than per item?</summary>
    public virtual bool AllowPerPixelScrolling {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    #endregion
    #region AllowFilter
    /// <summary>Allow display of the filter panel / button to user?</summary>
    public virtual bool AllowFilter {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }

    /// <summary>
    /// Set from the filter string of ViewConfiguration, unless DoNotSaveViewChanges is true.
    /// </summary>
    public virtual CriteriaOperator FilterCriteria {
        get { return GetValue<CriteriaOperator>(); }
        set { SetValue(value); }
    }
    /// <summary>User-state: Filtering active by user?</summary>
    public virtual bool IsFilterEnabled {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    /// <summary>Allow display of search panel to the user?</summary>
    public virtual bool AllowSearch {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }

    #endregion
    #region Selection
    public virtual bool MultiSelection {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    /// <summary>Display? the selection summaries if multiple objects are selected at the same time.</summary>
    public virtual bool ShowSelectionSummaries {
        get { return GetValue<bool>(); }
        set { SetValue(value); }
    }
    #endregion


    public virtual ObservableCollection<ERPViewSummaryConfiguration> SummaryConfig {
        get { return GetValue<ObservableCollection<ERPViewSummaryConfiguration>>(); }
        set { SetValue(value); }
    }
    /// <summary>
    /// The setter runs its configuration only when the value actually changes, and it then expects
    /// Configuration to be non-null.
    /// </summary>
    public FormsViewConfiguration ViewConfiguration { get => GetValue<FormsViewConfiguration>(); protected set {
        if (SetValue(value)) {
            //configure
            ShowSumRow = ViewConfiguration.Configuration.ShowSummary;
            AllowGrouping = ViewConfiguration.Configuration.ShowGroupBox;
            AllowSearch = ViewConfiguration.Configuration.AllowSearch;
            ShowPreview = ViewConfiguration.Configuration.ShowPreview;
            AllowFilter = ViewConfiguration.Configuration.AllowFilter;
            // With DoNotSaveViewChanges set, the current FilterCriteria is kept instead of being
            // replaced. An empty filter string clears the criteria to null, and any other string
            // is parsed.
            if (!DoNotSaveViewChanges) {
                FilterCriteria = string.IsNullOrEmpty(ViewConfiguration.Configuration.Filter)
                    ? null
                    : CriteriaOperator.Parse(ViewConfiguration.Configuration.Filter);
            }
            // Copies the summary entries into a new collection, which is empty when the
            // configuration has none.
            SummaryConfig = new ObservableCollection<ERPViewSummaryConfiguration>(
                ViewConfiguration.Configuration.SummaryConfiguration ?? new ERPViewSummaryConfiguration[0]);
        }
    } }
    public bool DoNotSaveViewChanges { get => GetValue<bool>(); set => SetValue(value); }
    public bool UseInitialClientFilter { get => GetValue<bool>(); set => SetValue(value); }
    #endregion
    #region GridControl related commands
    /// <summary>
    /// Pulls the current layout from the view first, so the returned configuration reflects the
    /// grid as it is now. It throws when no GetGridConfiguration handler supplies data.
    /// </summary>
    public FormsViewConfiguration GetViewConfiguration() {
        PullGridConfiguration();
        return ViewConfiguration;
    }

    public DelegateCommand<object> DoubleClickCommand { get => GetValue<DelegateCommand<object>>(); private set => SetValue(value); }
    public DelegateCommand ResetViewCommand { get => GetValue<DelegateCommand>(); private set => SetValue(value); }
    /// <summary>
    /// The timestamp changes before the event is raised, so bindings that observe
    /// GridSelectionChangedNotification are notified on every call, even when the selected object
    /// is unchanged.
    /// </summary>
    public void OnGridSelectionChanged() {
        GridSelectionChangedNotification = DateTime.Now;
        GridSelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public DateTime GridSelectionChangedNotification { get => GetValue<DateTime>(); private set => SetValue(value); }
    /// <summary>
    /// Bound to the grid's current item. Only an actual change reaches SelectionChanged and
    /// OnGridSelectionChanged.
    /// </summary>
    public object SelectedObjectIntern {
        get => GetValue<object>();
        set {
            if (SetValue(value)) {
                // In asynchronous data modes the grid hands out thread-safe proxy rows, so the
                // proxy is unwrapped to OriginalRow and derived models always receive the
                // underlying row object.
                if (value is ReadonlyThreadSafeProxyForObjectFromAnotherThread proxyValue) {
                    SelectionChanged(proxyValue.OriginalRow);
                } else {
                    SelectionChanged(value);
                }
                OnGridSelectionChanged();
            }
        }
    }

    public virtual IList SelectedItems { get => GetValue<IList>(); set => SetValue(value); }

    #endregion
    #region virtual methods - to be overriden in derived models / actual grid contents

    public virtual void OnSummaryChanged() { }
    
    public virtual void DoDoubleClick(object rowItem) {}
    
    public virtual void ResetView() {}
    public virtual void SelectionChanged(object sel) { }
    public virtual IEnumerable<ContextMenuAction> ContextMenuItems => Array.Empty<ContextMenuAction>();
    /// <summary>
    /// Offers only those context menu actions whose NeedsEntry is false.
    /// </summary>
    public virtual IEnumerable<ContextMenuAction> NewContextMenuItems => ContextMenuItems.Where(a => !a.NeedsEntry);
    public virtual bool AllowDop => false;
    #endregion

    #region grouping, tabs behaviour

    public GridColumn SelectedColumn { get => GetValue<GridColumn>(); set { if (SetValue(value)) { 
        SelectedColumnChanged();
    } } }

    /// <summary>
    /// A field name that matches no column counts as internal (true); only a listed column reports
    /// its own IsInternal flag.
    /// </summary>
    internal bool IsInternal(string fieldName) {
        var column = GridColumns.FirstOrDefault(a => a.FieldName == fieldName);
        if (column == null) { return true; }
        return column.IsInternal;
    }

    protected virtual void SelectedColumnChanged() {
        
    }
    #endregion

    #region native drag / drop capabilities

    public virtual bool CanDropFiles(string[] files) => false;

    public virtual void DropFiles(OutlookDataObjectWpf odo, OutlookDataFile[] files) {}

    #endregion
    #endregion
    #region Methods

    #region Synchronization-Methods (ViewConfiguration/ViewModel)

    /// <summary>
    /// Starts with empty args and lets the GetGridConfiguration handler fill Data. It then converts
    /// that data together with the current GridColumns and assigns ViewConfiguration, which updates
    /// the flag properties through its setter.
    /// </summary>
    protected ViewConfigurationEventArgs PullGridConfiguration() {
        var args = new ViewConfigurationEventArgs(null);
        GetGridConfiguration?.Invoke(this, args);
        if (args.Data == null) {
            throw new Exception("Keine GridConfiguration erhalten.");
        }

        ViewConfiguration = ViewConverter.CreateViewConfiguration(args.Data, GridColumns);
        return args;
    }

    public void PushViewConfiguration() {
        // Dereferences ViewConfiguration, so a configuration must have been set or pulled before
        // this is called.
        RestoreViewConfiguration?.Invoke(this, new ViewConfigurationEventArgs(ViewConfiguration.Configuration));
    }

    #endregion

    #region Selection

    #region SelectByKey
    /// <summary>
    /// Selects an element with a given key and optionally sets focus.
    /// </summary>
    public void SelectByKey(string key, bool focus, params object[] values) {
        // Key names the column to match, and values are the key values to select.
        PerformSelectByKey?.Invoke(this, new SelectByKeyEventArgs(key, focus, values));
    }

    /// <summary>
    /// Selects an element with a given key and optionally sets focus.
    /// </summary>
    public async Task<object[]> SelectByKeyAsync(string key, bool moveFocus, params object[] values) {
        // The result comes from the Task on the args, which the view's handler is expected to
        // complete once the rows are selected.
        var args = new SelectByKeyAsyncEventArgs(key, moveFocus, values);
        PerformSelectByKeyAsync?.Invoke(this, args);
        return await args.Task;
    }
    #endregion
    #region FocusByValue
    /// <summary>
    /// Set the focus to the element with a given value.
    /// </summary>
    public void FocusByValue(object value) {
        var args = new FocusByValueEventArgs(value);
        PerformFocusByValue?.Invoke(this, args);
    }
    #endregion
    #region SelectFirstRow
    /// <summary>
    /// Select the first row and set focus
    /// </summary>
    public void SelectFirstRow() {
        PerformSelectFirstRow?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #endregion
    /// <summary>
    /// The view decides how the action is carried out; this method only forwards it.
    /// </summary>
    public void OpenEditForm(ERPViewAction action) {
        PerformOpenEditForm?.Invoke(this, new EventArgs<ERPViewAction>(action));
    }

    public void EditNewRow(ERPViewAction action) {
        PerformEditNewRow?.Invoke(this, new EventArgs<ERPViewAction>(action));
    }

    public virtual ERPView View { get => null; protected set {} }
    
    public void ExportViewData(ViewExportType type, bool askForFile, bool openFile) {
        // askForFile and openFile are passed through unchanged to the view's export handler.
        PerformViewExport?.Invoke(this, new PerformViewExportEventArgs(type, askForFile, openFile));
    }

    /// <summary>
    /// A null ids argument is treated as an empty array, and a null data source makes the call do
    /// nothing. The deferred asynchronous path applies when the grid's list source is an
    /// AsyncListWrapper; any other list source takes the direct refresh at the end.
    /// </summary>
    public void ReloadDataSource(ListSourceDataSourceBase dataSource, bool doFocus, object[] ids = null) {
        ids ??= [ ];
        if (dataSource != null) {
            void RealizeReload() {
                // Navigating the API graph - the intersection where the Devexpress API meets the perverted structure through which a user can interact with a datagrid.
                var gridControl = GridService?.GridControl;
                var asyncList = gridControl?.DataController?.ListSource as AsyncListWrapper;
                // The property is looked up by reflection including non-public members; if it is
                // not found, the direct refresh path below is used instead.
                var wcProperty = typeof(DataControlBase).GetProperty("WaitCompletionRequested", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (asyncList != null && wcProperty != null) {
                    // While an earlier reload is still running, a closure that repeats this call
                    // with the same arguments is stored and the method returns; the continuation
                    // of the running reload invokes it afterwards.
                    if (m_activeReload?.IsCompleted == false) {
                        m_nextRefresh = () => ReloadDataSource(dataSource, doFocus, ids); 
                        return;
                    }
                    
                    // Saves the indicator type so it can be restored later, shows a panel
                    // indicator, and opens selection and update batches, so that the grid does not
                    // repaint or report selection changes at every step of the reload.
                    var waitIndicatorType = gridControl.View.WaitIndicatorType;
                    gridControl.View.WaitIndicatorType = WaitIndicatorType.Panel;
                    wcProperty.SetValue(gridControl, true);
                    gridControl.DataController.Selection.BeginSelection();
                    gridControl.DataController.BeginUpdate();
                    
                    async Task DoReload() {
                        // These flags record which batches have already been closed, so the
                        // finally block closes only the rest and Begin/End calls stay balanced
                        // even when an exception is thrown.
                        bool updateEnded = false, selectionEnded = false;
                        try {
                        DataSourceHelpers.Refresh(dataSource);

                        if (dataSource is EntityInstantFeedbackDataSource or ODataInstantFeedbackDataSource) {
                            await gridControl.View.RefreshDataSourceAsync();
                        }
                        // Polls up to 20 times at 100 ms intervals, so it waits at most about two
                        // seconds for the asynchronous list to become valid, then continues even
                        // if it is still not valid.
                        for (int i = 0; i < 20; i++) {
                            if (asyncList.IsValidState) { break; }
                            await Task.Delay(100);
                        }
                        // Looks up all IDs at the same time in the ID column; int.MinValue marks
                        // an ID that was not found, and such IDs are dropped. For example, ids {5,
                        // 9} with 9 missing gives a single row handle.
                        int[] rows = (await Task.WhenAll(ids.Select(id => gridControl.FindRowByValueAsync(@"ID", id)))).Where(a => a != int.MinValue).ToArray();
                        
                        gridControl.DataController.EndUpdate();
                        updateEnded = true;
                        wcProperty.SetValue(gridControl, true);
                        // When IDs were given, the found rows replace the current selection. Focus
                        // moves to the first found row only when the focused row is not one of
                        // them.
                        if (ids.Length > 0) {
                            gridControl.DataController.WaitForAsyncEnd();
                            if (rows.Length > 0) {
                                gridControl.UnselectAll();
                                foreach (var row in rows) {
                                    gridControl.SelectItem(row);
                                }
                                if (!rows.Contains(gridControl.View.FocusedRowHandle)) {
                                    gridControl.View.FocusedRowHandle = rows.First();
                                }
                            }
                        }
                        // The selection batch is closed before RaiseChanged, so listeners get a
                        // single change notification for the whole reselection.
                        gridControl.DataController.Selection.EndSelection();
                        selectionEnded = true;
                        gridControl.DataController.Selection.RaiseChanged();
                        // The completion flag is cleared 100 ms after the selection change. After
                        // another 900 ms the layout is updated, the indicator type is restored and
                        // DataSourceReloaded is raised.
                        await Task.Delay(100);
                        wcProperty.SetValue(gridControl, false);
                        
                        await Task.Delay(900);
                        ((IDataControllerVisualClient)gridControl).UpdateLayout();
                        gridControl.View.WaitIndicatorType = waitIndicatorType;
                        DataSourceReloaded?.Invoke(this, EventArgs.Empty);
                        } finally {
                            // Runs on success and on failure alike, closing any batch left open
                            // and always resetting the completion flag and the indicator type.
                            if (!updateEnded) { gridControl.DataController.EndUpdate(); }
                            if (!selectionEnded) { gridControl.DataController.Selection.EndSelection(); }
                            wcProperty.SetValue(gridControl, false);
                            gridControl.View.WaitIndicatorType = waitIndicatorType;
                        }
                    }

                    // The continuation runs on the synchronization context of the caller. It logs
                    // a faulted reload and then runs the pending request, clearing the field first
                    // so that the rerun can defer a further request of its own.
                    m_activeReload = DoReload();
                    m_activeReload.ContinueWith(x => {
                        if (x.IsFaulted) { Logging.WriteException(x.Exception); }
                        var nextRefresh = m_nextRefresh;
                        m_nextRefresh = null;
                        nextRefresh?.Invoke();
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                    return;
                }

                // Direct refresh: reselects by ID through the view's select-by-key handler using
                // doFocus, and raises DataSourceReloaded straight away without waiting.
                DataSourceHelpers.Refresh(dataSource);
                if (dataSource is EntityInstantFeedbackDataSource or ODataInstantFeedbackDataSource) {
                    gridControl.View.RefreshDataSourceAsync();
                }
                SelectByKey(@"ID", doFocus, ids);
                DataSourceReloaded?.Invoke(this, EventArgs.Empty);
            }
            RealizeReload();
        }
    }

    /// <summary>
    /// Gives a display format only to Sum, Min, Max or Average items that have none yet, and only
    /// when SummaryConfig has no entry with the same field, column placement and type. The format
    /// comes from the column's PrintFormat config entry; for example, a Sum item with PrintFormat
    /// "{0:N2}" gets "Summe: {0:N2} €".
    /// </summary>
    public void PreprocessSummaryItem(GridSummaryItem gsi) {
        if (String.IsNullOrEmpty(gsi.DisplayFormat) && UseFormat(gsi.SummaryType) && String.IsNullOrEmpty(gsi.DisplayFormat)) {
            if (SummaryConfig == null || !SummaryConfig.Any(a => a.FieldName == gsi.FieldName && gsi.ShowInColumn == a.Column && a.Type == gsi.SummaryType.ToCommonType())) {
                var column = GridColumns.FirstOrDefault(a => a.FieldName == gsi.FieldName);
                if (column != null) {
                    if (column.Config.TryGetValue("PrintFormat", out var format)) {
                        gsi.DisplayFormat = GetPrefix(gsi.SummaryType) + ": " + format + " €";
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only these four aggregate types have a monetary format applied.
    /// </summary>
    private bool UseFormat(SummaryItemType summaryType) {
        switch (summaryType) {
            case SummaryItemType.Sum:
            case SummaryItemType.Min:
            case SummaryItemType.Max:
            case SummaryItemType.Average:
                return true;
            default:
                return false;
        }
    }
    /// <summary>
    /// Label used in front of the formatted value; it is empty for summary types that have no label
    /// here.
    /// </summary>
    private string GetPrefix(SummaryItemType summaryType) {
        switch (summaryType) {
            case SummaryItemType.Average: return "Mittel.Wert";
            case SummaryItemType.Sum: return "Summe";
            case SummaryItemType.Min: return "Minimum";
            case SummaryItemType.Max: return "Maximum";
            default: return string.Empty;
        }
    }
    
    /// <summary>
    /// On a change, CommandManager.InvalidateRequerySuggested makes WPF re-query CanExecute, so
    /// command availability follows the state of the operation.
    /// </summary>
    public bool IsAsyncOperationInProgress { get => GetValue<bool>(); set { if (SetValue(value)) { CommandManager.InvalidateRequerySuggested(); } } }

    /// <summary>
    /// Falls back to DummyEntityViewContainer.Instance when there is no grid service or the service
    /// gives no container.
    /// </summary>
    public IViewEntityContainer ViewEntityContainer => GridService?.ViewEntityContainer ?? DummyEntityViewContainer.Instance;
    #endregion

    #region IDisposable Support
    /// <summary>
    /// Set on the first Dispose call; later calls find it set and do nothing.
    /// </summary>
    private bool disposedValue = false;

    /// <summary>
    /// The base class only marks itself disposed; derived models override this method to release
    /// their own resources.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (!disposedValue) {
            disposedValue = true;
        }
    }

    public void Dispose() {
        Dispose(true);
    }
    #endregion
}
