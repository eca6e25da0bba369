/*
 * Drives one ERP view's grid and scheduler pages: it holds the data sources, the selection, the
 * prefilter actions and the scheduler colours, and it handles files dropped onto the view. The
 * constructor hooks config-reset and connection notifications, loads the view through Reload and
 * asks the server for change notifications on this view. Matching view-data notifications start a
 * one-shot timer with a random delay, and its tick calls ReloadDataSource, so a burst of
 * notifications leads to one reload. Dropped files first try a matching import config; otherwise
 * they create new records or attach to the selected one. Dispose undoes the subscriptions and the
 * notification request.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.Reporting;
using MelnoTec.SME.SharedTypes;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.DataSources;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.ReportDesigner;
using DevExpress.Xpf.Scheduling;
using DevExpress.XtraPrinting.Serialization;
using DevExpress.XtraReports.UserDesigner;
using DevExpress.XtraScheduler;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using EntryLock = MelnoTec.ERP.Connection.EntryLock;

namespace MelnoTec.DMS.ClientPlugin.ERP;
using Connection = MelnoTec.DMS.App.Connect.Connection;

internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, IExportModel, IPrefilterModelParent
{
    /// <summary>
    /// Stored as the Timestamp of the saved view configuration in ExportView; starts at MinValue.
    /// </summary>
    DateTime m_viewTimestamp = DateTime.MinValue;
    /// <summary>
    /// Lower bound for reacting to view-data notifications: a notification whose newest timestamp
    /// is not later than this does not schedule a reload. MinValue lets any timestamped
    /// notification through.
    /// </summary>
    DateTime m_lastReload = DateTime.MinValue;
    /// <summary>
    /// Source of the random reload delay, so several clients receiving the same notification do not
    /// all reload at the same moment.
    /// </summary>
    Random m_random = new Random();

    protected int m_UnhandledSelectionChanged = 0;
    protected object LockObject { get; } = new object();
    private bool m_InEdit;

    public TaskCompletionSource<bool> DataSourceLoadedTask { get; } = new TaskCompletionSource<bool>();

    private ERPView m_view;
    /// <summary>
    /// Newest timestamp seen across all notifications, for any view; it only moves forward.
    /// </summary>
    private DateTime? m_lastNotificationTimestamp;
    /// <summary>
    /// One-shot reload timer on the model's dispatcher at Background priority. IsEnabled doubles as
    /// the "reload pending" flag that suppresses duplicate notifications.
    /// </summary>
    private DispatcherTimer m_reloadTimer;
    ListSourceDataSourceBase m_dataSource;
    /// <summary>
    /// Handle returned by RequestViewNotifications for this view; disposing it in Dispose ends the
    /// request.
    /// </summary>
    EntryLock m_viewChangeLock;
    private string m_displayName;
    private string m_appIcon;
    private string m_path;

    List<IToolbarAction> m_toolbarActionsMainWindow;
    List<ToolbarItemModel> m_toolbarActions;
    List<ToolbarItemModel> m_analyseToolbarActions;
    /// <summary>
    /// When present at Dispose, its Shown handler is removed and it is detached before the
    /// reference is dropped.
    /// </summary>
    EmbeddedEntityEditDialog m_editDialog;
    bool m_priorAttachment;

    private bool m_reloadPending;
    /// <summary>
    /// Lazily built by SchedulerColorDict; null means not built yet, and SaveColorDict writes
    /// nothing in that case.
    /// </summary>
    private Dictionary<string, SolidColorBrush> m_colorDict;
    /// <summary>
    /// Compared with ActiveSchedulerViewIndex in ExportView; any difference forces the view
    /// configuration to be saved.
    /// </summary>
    private int m_initActiveSchedulerViewIndex;
    private List<IColumnInfo> m_documentPreviewColumns;
    private ObservableBindingList<ContextMenuAction> m_contextMenuItems;
    private ObservableBindingList<ContextMenuAction> m_newContextMenuItems;
    private IEnumerable<ERPViewAction> m_importActions;
    private IEnumerable<ContextMenuAction> m_copyCellCommands;
    private IEnumerable<ContextMenuAction> m_copyCommands;

    HashSet<string> m_availableAnalyseStateIds = new HashSet<string>();

    public TableViewModel(
        ConnectionAddon addon,
        Dispatcher dispatcher,
        ERPView view,
        string path,
        string filter = null,
        bool saveViewConfig = true,
        ERPViewActions prefilterActions = null)
        : base(addon, dispatcher)
    {
        m_path = path;

        DeleteCommand = new DelegateCommand(DoDelete, CanDelete);

        ServerFilter = filter;

        // Strong subscription to a shared helper; only Dispose removes it, so a model that is
        // never disposed stays reachable through this handler.
        Helper.MelveVo.ResetConfig += MelveVo_ResetConfig;

        m_view = view;
        MultiSelection = true;
        ShowSelectionSummaries = true;

        ShowPrefilter = true;
        SelectedEntities = new List<ERPViewEntity>();
        // SelectedItems and SelectedEntities point to the same list instance, so filling one fills
        // the other.
        SelectedItems = SelectedEntities;

        // When false, ExportView returns at once and no grid or scheduler layout is persisted for
        // this instance.
        DoNotSaveViewChanges = !saveViewConfig;
        // Prefilter actions, when given, take precedence over the view's own actions through
        // ViewActions and GetActiveViewAction.
        FilteredViewActions = prefilterActions;

        // The timer must exist before the notification handler is registered, because that handler
        // locks on it and starts it.
        m_reloadTimer = new DispatcherTimer(DispatcherPriority.Background, dispatcher);
        m_reloadTimer.Tick += ReloadTimerTick;

        Reload();

        // A weak subscription, so the long-lived connection does not keep this model alive;
        // Dispose still removes it explicitly.
        WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(
            Addon.ERPConnection, nameof(ERPConnection.Notifications), ERPConnectionNotifications
        );

        // Registers interest in notifications for this view's ViewRef; without it the server-side
        // change notifications handled below would not be requested.
        m_viewChangeLock = Addon.ERPConnection.RequestViewNotifications(view.Actions.ViewRef);
    }

    private void ReloadTimerTick(object sender, EventArgs e)
    {
        // Stopping first makes the timer fire once per start and clears IsEnabled, so a
        // notification arriving during the reload can schedule the next one.
        m_reloadTimer.Stop();
        ReloadDataSource();
    }

    private void ERPConnectionNotifications(object sender, NotificationEventArgs e)
    {
        // Tracks the newest notification timestamp of the batch; the Where filter guarantees
        // Timestamp has a value inside the loop.
        foreach (var notification in e.Notifications.Where(a => a.Timestamp.HasValue))
        {
            if ((m_lastNotificationTimestamp == null) || (m_lastNotificationTimestamp.Value < notification.Timestamp!.Value))
            {
                m_lastNotificationTimestamp = notification.Timestamp;
            }
        }

        // Reload grid control if the view's data has been changed
        if (e.Notifications.Any(n => n.Values.ContainsKey(GridDataSource.KEY_VIEW_REF) && n.Values[GridDataSource.KEY_VIEW_REF] == m_view.Actions.ViewRef.ToString() && n.Type == NotificationType.ViewData))
        {
            // Newest timestamp among this view's ViewData notifications in the batch.
            DateTime? recentUpdate = null;

            foreach (var n in e.Notifications.Where(n => n.Values.ContainsKey(GridDataSource.KEY_VIEW_REF) && n.Values[GridDataSource.KEY_VIEW_REF] == m_view.Actions.ViewRef.ToString() && n.Type == NotificationType.ViewData))
            {
                // Lifted comparison with a null Timestamp is false, so notifications without a
                // timestamp never change recentUpdate; if none has one it stays null.
                if (recentUpdate == null || recentUpdate.Value < n.Timestamp)
                {
                    recentUpdate = n.Timestamp;
                }
            }

            // A null recentUpdate always schedules a reload. Otherwise, with m_lastReload at
            // 10:00:05, a notification stamped 10:00:03 is ignored and one stamped 10:00:07
            // schedules a reload.
            if (recentUpdate == null || recentUpdate.Value > m_lastReload)
            {
                // Makes the check-and-start of the timer a single step, so two handlers cannot
                // both start it.
                lock (m_reloadTimer)
                {
                    if (!m_reloadTimer.IsEnabled)
                    {
                        // The server often sends duplicate "reload required" notifications,
                        // which would cause the view to reload itself multiple times.
                        // The first notification starts a reload after a random delay;
                        // further notifications are ignored while that reload is pending.
                        // Dashboard views use a longer delay.

                        double value = m_random.Next(1000);

                        // Next(1000) yields 0 to 999 ms; dashboard views instead use Next(5000), 0
                        // to 4999 ms, which spreads their reloads further apart.
                        if (IsDashboardView)
                        {
                            value = m_random.Next(5000);
                        }

                        m_reloadTimer.Interval = TimeSpan.FromMilliseconds(value);

                        m_reloadTimer.Start();
                    }
                }
            }
        }

        // Reload scheduler analyse views
        if (e.Notifications.Any(n => { return n.Values.ContainsKey("nodeid") && n.Values["nodeid"] == m_view.Id.ToString() && n.Type == NotificationType.NodeChanged; }))
        {
            // Reload left ribbon 
            UpdateAnalyseViewList();
        }
    }

    public override string DisplayName => m_displayName;


    public bool IsHomeView { get; set; }

    public ERPTableView TableView { get; set; }
    public IListSource DataSource
    {
        get { return GetValue<IListSource>(nameof(DataSource)); }
        protected set { SetValue(value, nameof(DataSource)); }
    }

    public bool ShowPrefilter
    {
        get { return GetValue<bool>(nameof(ShowPrefilter)); }
        set { SetValue(value, nameof(ShowPrefilter)); }
    }

    public PrefilterModel[] Prefilters
    {
        get { return GetValue<PrefilterModel[]>(nameof(Prefilters)); }
        protected set { SetValue(value, nameof(Prefilters)); }
    }

    public ERPViewActions FilteredViewActions
    {
        get { return GetValue<ERPViewActions>(nameof(FilteredViewActions)); }
        protected set { SetValue(value, nameof(FilteredViewActions)); }
    }

    public ERPViewActions UnfilteredViewActions => View?.Actions;

    public ERPViewActions ViewActions => (FilteredViewActions ?? UnfilteredViewActions);

    /// <summary>
    /// Maps an action to its counterpart in the prefiltered set by ActionParameter, falling back to
    /// the action itself; null input gives null. Example: with a filtered action that has the same
    /// parameter, that filtered instance is returned instead of the unfiltered one.
    /// </summary>
    public ERPViewAction GetActiveViewAction(ERPViewAction action)
    {
        return action == null
            ? null
            : (FilteredViewActions?.ViewActions.FirstOrDefault(a => a.ActionParameter == action.ActionParameter))
            ?? action;
    }

    public IQueryable<ERPViewEntity> SchedulerDataSource
    {
        get { return GetValue<IQueryable<ERPViewEntity>>(nameof(SchedulerDataSource)); }
        protected set { SetValue(value, nameof(SchedulerDataSource)); }
    }

    /// <summary>
    /// Built once per instance from the per-server, per-view configuration store; later reads
    /// return the cached dictionary until m_colorDict is reset.
    /// </summary>
    public Dictionary<string, SolidColorBrush> SchedulerColorDict
    {
        get
        {
            if (m_colorDict == null)
            {
                var dict = new Dictionary<string, SolidColorBrush>();

                // Stored colours are used only when the stored version equals
                // ERPScheduler.AppointmentColourVersion. A missing or unparsable version leaves
                // version at 0, since TryParse writes 0 on failure.
                var versionJSON = ConfigHelper.GetConfiguration(Addon.Connection.URI.ToString(), View.Id, "view_styles_version");

                uint version = 0;

                _ = uint.TryParse(versionJSON, out version);

                if (version == ERPScheduler.AppointmentColourVersion)
                {
                    var configJSON = ConfigHelper.GetConfiguration(Addon.Connection.URI.ToString(), View.Id, "view_styles");

                    if (!string.IsNullOrEmpty(configJSON))
                    {
                        try
                        {
                            // A JSON "null" deserialises to null and is replaced by an empty
                            // dictionary, so the label loop below still runs.
                            var loadedConfigDict = JsonConvert.DeserializeObject<Dictionary<string, System.Drawing.Color>>(configJSON) ?? new();

                            // Label colours from the scheduler information overwrite stored
                            // colours with the same id, so labels always win over saved values.
                            if (SchedulerInformation?.Label is not null)
                            {
                                foreach (var l in SchedulerInformation.Label)
                                {
                                    loadedConfigDict[l.Id] = l.Color;
                                }
                            }
                            
                            foreach (var kvp in loadedConfigDict)
                            {
                                dict[kvp.Key] = Helper.ToBrush(kvp.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            // After an exception the dictionary may be empty or only partly
                            // filled; it is still cached below, so the stored config is not read
                            // again.
                            Logging.WriteException(ex);
                        }
                    }
                }

                // Cached even when empty, for example on a version mismatch, so a stale
                // configuration never reappears in this instance.
                m_colorDict = dict;
            }

            return m_colorDict;
        }
    }

    /// <summary>
    /// Converts the cached brushes back to System.Drawing colours and stores them together with the
    /// current colour version, so the next SchedulerColorDict read accepts them.
    /// </summary>
    private void SaveColorDict()
    {
        if (m_colorDict != null)
        {
            var copy = new Dictionary<string, System.Drawing.Color>();

            foreach (var kvp in m_colorDict)
            {
                copy[kvp.Key] = Helper.ToColor(kvp.Value);
            }

            string json = JsonConvert.SerializeObject(copy);

            ConfigHelper.SetConfiguration(Addon.Connection.URI.ToString(), View.Id, "view_styles", json);
            ConfigHelper.SetConfiguration(Addon.Connection.URI.ToString(), View.Id, "view_styles_version", ERPScheduler.AppointmentColourVersion.ToString());
        }
    }


    public int ActiveSchedulerViewIndex
    {
        get { return GetValue<int>(nameof(ActiveSchedulerViewIndex)); }
        set { SetValue(value, nameof(ActiveSchedulerViewIndex)); }
    }

    /// <summary>
    /// Clearing both sources makes the bound grid and scheduler drop their current rows and
    /// columns.
    /// </summary>
    protected void ResetColumns()
    {
        DataSource = null;
        SchedulerDataSource = null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Releases the data sources before the event subscriptions and the notification
            // request are undone; the base class is disposed last.
            m_dataSource = null;

            DataSource = null;
            SchedulerDataSource = null;

            Helper.MelveVo.ResetConfig -= MelveVo_ResetConfig;

            WeakEventManager<ERPConnection, NotificationEventArgs>.RemoveHandler(
                Addon.ERPConnection, nameof(ERPConnection.Notifications), ERPConnectionNotifications
            );

            m_viewChangeLock?.Dispose();
            m_viewChangeLock = null;

            if (m_editDialog != null)
            {
                m_editDialog.Shown -= EditDialogShown;
                m_editDialog?.Detach();
            }

            m_editDialog = null;
        }

        base.Dispose(disposing);
    }

    public List<ERPViewEntity> SelectedEntities
    {
        get { return GetValue<List<ERPViewEntity>>(nameof(SelectedEntities)); }
        set { SetValue(value, nameof(SelectedEntities)); }
    }

    /// <summary>
    /// Returns either the current selection or every row the grid currently shows after filtering
    /// and sorting. Rows that are not ERPViewEntity are dropped by OfType, and an empty array is
    /// returned when the grid is not available.
    /// </summary>
    public ERPViewEntity[] GetEntities(bool useWholeView)
    {
        if (!useWholeView)
        {
            return SelectedEntities.ToArray();
        }
        else
        {
            if (TableView?.Grid?.grid?.DataController != null)
            {
                // The loading indicator covers the possibly long row walk; finally resets it even
                // if reading the rows throws.
                ShowLoading = true;
                try
                {
                    return TableView.Grid.grid.DataController.GetAllFilteredAndSortedRows().OfType<ERPViewEntity>().ToArray();
                }
                finally
                {
                    ShowLoading = false;
                }
            }
            else return Array.Empty<ERPViewEntity>();
        }
    }

    /// <summary>
    /// Mirrors GetEntities without building arrays; in whole-view mode a missing grid makes the
    /// lifted comparison false.
    /// </summary>
    public bool HasEntitites(bool useWholeView)
    {
        if (!useWholeView)
        {
            return SelectedEntities.Any();
        }
        else
        {
            return TableView?.Grid?.grid?.VisibleRowCount > 0;
        }
    }

    #region Drop files

    public event EventHandler EditorClosed;

    public override bool AllowDop => true;

    /// <summary>
    /// Empty drops are refused, import takes precedence over record creation, and any exception
    /// simply refuses the drop after logging.
    /// </summary>
    public override bool CanDropFiles(string[] files)
    {
        try
        {
            if (!files.Any())
            {
                return false;
            }

            return (ImportIsAllowed(files) || CreateFilesIsAllowed(files));
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            return false;
        }
    }

    /// <summary>
    /// Determines if import of the files is possible in this context.
    /// </summary>
    /// <param name="files">Files to import.</param>
    /// <returns>True, if import is allowed, false otherwise.</returns>
    private bool ImportIsAllowed(string[] files)
    {
        // Only the yes/no answer matters here; the matched action and config are discarded.
        return TryGetImportConfig(files, ImportActions, out _, out _);
    }

    /// <summary>
    /// Determines if file creation is possible in this context.
    /// </summary>
    /// <param name="files">Files to create.</param>
    /// <returns>True, if creation is allowed, false otherwise.</returns>
    private bool CreateFilesIsAllowed(string[] files)
    {
        try
        {
            // Looks up the default select-file-and-create action among the view's unfiltered
            // actions; no such action means files cannot create records.
            var entity = ViewActionHelper.GetDefaultSelectFileAndCreateAction(View.Actions, Addon);

            if (entity == null)
            {
                return false;
            }

            return ViewActionHelper.IsSelectAndCreateFilesAllowed(entity, files);
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            return false;
        }
    }

    /// <summary>
    /// Being async void, every exception must be caught here; the outer catch shows a message
    /// instead of letting an error escape to the dispatcher.
    /// </summary>
    public override async void DropFiles(OutlookDataObjectWpf odo, OutlookDataFile[] files)
    {
        try
        {
            if (!files.Any())
            {
                return;
            }

            // File names only drive the import matching; the dropped data itself is read later
            // through the stream providers.
            var fileNames = files.Select(file => file.FileName).ToArray();

            if (ImportIsAllowed(fileNames))
            {
                try
                {
                    // Only import actions with a parameter can match, because the parameter is
                    // compared against each import config's Type.
                    var importActions = ViewActionHelper.GetImportActions(ViewActions)
                        .Where(a => !string.IsNullOrEmpty(a.ActionParameter));

                    var ext = Path.GetExtension(files.FirstOrDefault().FileName);

                    var previewfiles = new List<OutlookStreamProvider>();

                    // One stream provider per dropped file, indexed in drop order, so the import
                    // reads each file's content from the drop data object.
                    for (int i = 0; i < files.Length; i++)
                    {
                        previewfiles.Add(new OutlookStreamProvider(odo, i, files[i]));
                    }

                    if (TryGetImportConfig(fileNames, importActions, out var outAction, out var outConfig))
                    {
                        Logging.WriteInfo("Beginning file import {FileType} [{FileNames}]",
                            outConfig.Name,
                            outConfig.Type,
                            (fileNames != null && fileNames.Any()) ? string.Join(", ", fileNames) : "<This import type does not provide a filename pattern>"
                        );

                        // The first file name is already in the info entry; the rest are logged
                        // one by one at debug level.
                        foreach (var fileName in fileNames.Skip(1))
                        {
                            Logging.WriteDebug(fileName);
                        }

                        var outFiles = previewfiles.ToArray();

                        FileImportHelper.DoImport(outFiles, View, HelperService, Addon, outAction, outConfig);

                        // Reloads right after the import so the imported rows appear without
                        // waiting for a server notification.
                        ReloadDataSource();

                        HelperService.ShowMessage(tr._("The import has been successfully completed."), tr._("Import"), MessageButton.OK, MessageIcon.Information);
                    }
                    else
                    {
                        Logging.WriteError("The file import was aborted: No suitable import was found.");

                        // An import was not found for this file.
                        HelperService.ShowMessage(tr._("The file import was aborted: No suitable import was found."),
                            tr._("Import failed"), MessageButton.OK, MessageIcon.Error);
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);

                    // Something went wrong during the import
                    HelperService.ShowMessage(tr._("An unrecoverable error has occurred. The import has been aborted. {0}", ex.Unwrap().Message), tr._("Import failed"), MessageButton.OK, MessageIcon.Error);
                }
            }

            // Create entities with files
            else if (CreateFilesIsAllowed(fileNames))
            {
                // Uses ViewActions here, so a prefilter's action set, when present, supplies the
                // create action.
                var entity = ViewActionHelper.GetDefaultSelectFileAndCreateAction(ViewActions, Addon);

                await CreateEntitesForFiles(entity, odo, files);
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);

            // Unwraps container, reflection and aggregate wrappers down to the innermost exception
            // so the message shown describes the real cause.
            while ((ex is ContainerException || ex is System.Reflection.TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
                ex = ex.InnerException;

            HelperService.ShowMessage(tr._("The file import was aborted: {0}", ex.Unwrap().Message), tr._("Import failed"), MessageButton.OK, MessageIcon.Error);
        }
    }

    /// <summary>
    /// Returns an <see cref="ERPFileImportConfig"/> that matches the <paramref name="fileNames"/>.
    /// </summary>
    /// <param name="fileNames">File names to validate against.</param>
    /// <param name="importActions">Defines actions using a specific data import config</param>
    /// <param name="action">Action to use</param>
    /// <param name="config">Matching import config or <code>null</code> if no match was found.</param>
    /// <returns><code>True</code> if import config was found, <code>False</code> otherwise.</returns>
    private bool TryGetImportConfig(IEnumerable<string> fileNames, IEnumerable<ERPViewAction> importActions, out ERPViewAction action, out ERPFileImportConfig config)
    {
        // The first action, in importActions order, whose config matches every file wins; later
        // actions are not tried.
        action = null;
        config = null;

        if (fileNames != null && fileNames.Any())
        {
            foreach (var a in importActions)
            {
                // An action is linked to its import config by comparing the action's parameter
                // with the config's Type.
                var importConfig = View.ImportConfig.FirstOrDefault(cfg => cfg.Type == a.ActionParameter);

                if (importConfig != null)
                {
                    try
                    {
                        var filenameRegex = importConfig.FilenameRegex;

                        // A config without its own pattern takes the default pattern of its import
                        // type and keeps it, so later checks reuse it without another lookup.
                        if (string.IsNullOrEmpty(filenameRegex))
                        {
                            var importType = ImportModelFactory.GetImportType(importConfig.Type);

                            filenameRegex = importConfig.FilenameRegex = importType.FilenameRegex;
                        }

                        // The match is case-insensitive and not anchored unless the pattern itself
                        // is: a pattern "\.csv$" matches "Data.CSV".
                        var regex = new Regex(filenameRegex, RegexOptions.IgnoreCase);

                        // All files must match the same config; one mismatching file moves on to
                        // the next action.
                        if (fileNames.All(fileName => regex.IsMatch(fileName)))
                        {
                            action = a;
                            config = importConfig;

                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing config, for example an invalid pattern, is logged and skipped
                        // so the remaining actions are still tried.
                        Logging.WriteException(ex);
                    }
                }
            }
        }

        // Also reached for a null or empty file list, with both out values left null.
        return false;
    }

    private async Task CreateEntitesForFiles(ERPViewAction action, OutlookDataObjectWpf odo, OutlookDataFile[] files)
    {
        ERPViewEntity entity = null;
        // With several files the user picks one record (the one selected in the list) and all files
        // are attached to it. A single file goes to a newly created record.
        if (files.Length > 1)
        {
            // Exactly one record must be selected; with none or several the user is told and
            // nothing is attached.
            if (SelectedEntities.Count != 1)
            {
                HelperService.ShowMessage(tr._("Select the entity that you want to attach the files to:"), tr._("Attachment cancelled"));
                return;
            }
            entity = SelectedEntities[0];
        }
        // True only for multiple files; a single file always creates a new record, even when one
        // record is selected.
        bool attachEntity = entity != null;

        for (int i = 0; i < files.Length; i++)
        {
            var file = files[i];

            string fullPath = file.FilePath;

            // Files without a path, such as attachments dragged from a mail client, are first
            // written to a temporary file in the internet cache folder.
            if (string.IsNullOrEmpty(file.FilePath))
            {
                // The GUID prefix keeps names unique; GetFileName strips any directory part from
                // the dropped name.
                fullPath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.InternetCache),
                    Guid.NewGuid() + Path.GetFileName(file.FileName + file.FileExtension)
                );

                int attempts = 0;

                while (File.Exists(fullPath))
                {
                    // The name is regenerated up to 21 times; if the 22nd candidate also exists,
                    // the drop aborts with an IOException.
                    if (attempts > 20)
                    {
                        throw new IOException(tr._("Could not create temporary file '{0}' because it already exists.", fullPath));
                    }

                    fullPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.InternetCache),
                        Guid.NewGuid() + Path.GetFileName(file.FileName + file.FileExtension)
                    );

                    attempts++;
                }

                file.WriteFile(fullPath);
            }

            // Files are handled one after another: each awaited dialog must close before the next
            // file's dialog opens.
            if (!attachEntity)
            {
                // The new record gets the file in the action's document field before its dialog
                // shows; a cancelled dialog saves nothing.
                await DoEditDialog(action, false, null, (model, done, status) =>
                {
                    UploadToActionField(model, action, fullPath);
                    return true;
                });
            }
            else
            {
                AttachFileToEntity(action, entity, fullPath);
            }
        }
    }

    /// <summary>
    /// Puts the file at path into the document field the action names (its SelectFileAndCreateParameters.ColumnName)
    /// of the given record and saves the record, through the view's default edit action.
    /// </summary>
    private void AttachFileToEntity(ERPViewAction action, ERPViewEntity entity, string path)
    {
        // The record is locked through the default edit action's dialog reference; the using
        // declarations release the lock and the model after the save.
        var editAction = ViewActionHelper.GetDefaultEditAction(ViewActions, Addon);
        using var locks = new ERPLockDictionary(Addon);
        locks.AcquireLock(editAction.DialogRef, SourceId, entity.__Id);
        using var model = GetModel(editAction, new[] { entity }, locks);
        UploadToActionField(model, action, path);
        // Saves right away without opening an editor, so the attachment is stored as soon as the
        // drop completes.
        model.PerformSave(false);
    }

    /// <summary>
    /// Uploads the file at path into the model's document field that the select-file-and-create action names.
    /// </summary>
    private static void UploadToActionField(EntityEditModel model, ERPViewAction action, string path)
    {
        // If the parameter gives no column, or the matching field is not a document field, the
        // null-conditional call uploads nothing and no error is raised.
        var column = JsonConvert.DeserializeObject<MelnoTec.ERP.SelectFileAndCreateParameters>(action.ActionParameter)?.ColumnName;
        using var stream = File.OpenRead(path);
        (model.FieldList.FirstOrDefault(a => a.FieldName == column) as EntityDocumentPropertymodel)?.UploadFileInternal(Path.GetFileName(path), stream, true);
    }

    #endregion

    private void EditDialogShown(object sender, EventArgs e)
    {
        // Records the end of showing the editor as a checkpoint and then writes out the queued log
        // messages.
        Helper.Checkpoint("TableViewModel.ShowEditDialog", "Show editor done");

        Helper.LogMessageQueue();
    }

    private void ExportView(ERPView view)
    {
        if (DoNotSaveViewChanges)
        {
            return;
        }

        // The grid's current layout must be pulled into ViewConfiguration before it is read below;
        // otherwise the saved layout would be out of date.
        PullGridConfiguration();

        // Colours are written whenever they were built, independent of the change check below.
        SaveColorDict();

        var viewConfig = ViewConfiguration;

        // Saves when the active scheduler view differs from its initial index or when the layout
        // differs from the view definition.
        if (m_initActiveSchedulerViewIndex != this.ActiveSchedulerViewIndex || HasViewChanged(viewConfig, view, false))
        {
            ConfigHelper.SaveView(new ViewWrapper()
            {
                Timestamp = m_viewTimestamp,
                ServerURI = Addon.Connection.URI.ToString(),
                ViewConfig = viewConfig,
                SchedulerViewIndex = this.ActiveSchedulerViewIndex,
                ViewID = m_view.Id.ToString()
            });
        }
    }

    /// <summary>
    /// Clears the view, deletes this server's stored layout for the view and then reloads it, so
    /// the view's own definition applies again.
    /// </summary>
    public override void ResetView()
    {
        View = null;

        ConfigHelper.DeleteView(Addon.Connection.URI.ToString(), m_view.Id.ToString());

        Reload(null, false);
    }
}
