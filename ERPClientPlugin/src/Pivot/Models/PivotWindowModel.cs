/*
 * Hosts a pivot-grid window for one ERP view. It builds the window's toolbar, loads the grid's
 * view model on a background task and tears it down again whenever the view or a saved layout is
 * switched. Every switch goes through SwitchView, which destroys the current model, stores new
 * parameters and calls Attached. Attached waits for any earlier load and then starts a task that
 * loads the model, rebuilds the layout menu, sets the title and swaps the non-permanent toolbar
 * items on the UI thread. Saved layouts come from two sources, the view's own pivot configuration
 * and the user's, and user layouts are saved back to the connection as JSON.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Data.Extensions;
using DevExpress.Mvvm;
using DevExpress.Xpf.PivotGrid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;


namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;

internal class PivotWindowModel : ViewModelBase
{
    /// <summary>
    /// Lock object passed to WPF collection synchronization, so ToolbarItems can be changed from
    /// the background load task while bound controls read it.
    /// </summary>
    object m_toolbarItemsLock;
    /// <summary>
    /// The grid's view model; it is null before the first load finishes, after Destroy and when
    /// LoadModel fails.
    /// </summary>
    PivotWindowViewModel m_model;
    static List<PivotWindowModel> m_activeModels = new List<PivotWindowModel>();
    ToolbarItemModel m_changeViewItem;
    ToolbarItemModel m_reloadDataItem;
    /// <summary>
    /// Private copy of the current window parameters; SwitchView clones the caller's object into
    /// it, so the caller's later changes do not affect it.
    /// </summary>
    PivotWindowParams m_params;
    ERPView m_view;
    int? m_appId;
    ConnectionAddon m_addon;
    /// <summary>
    /// Set by Destroy and by a failed LoadModel; the load task checks it to stop early and discard
    /// a half-built model.
    /// </summary>
    bool m_detached;
    /// <summary>
    /// True once a load task has finished; while true, Attached starts no new load. DestroyInternal
    /// resets it.
    /// </summary>
    bool m_attached;
    string m_id;
    IAppParentWindow m_parentWindow;
    FavoriteAppWindow m_favWindow;
    DelegateCommand m_refreshCommand;
    /// <summary>
    /// Layouts defined by the view itself, as read by UpdateViewList; they are searched before the
    /// user's layouts.
    /// </summary>
    PivotConfiguration m_pivotConfiguration;
    /// <summary>
    /// The user's own layouts; SaveView and ManageViews edit this object in place and then
    /// serialize it.
    /// </summary>
    PivotConfiguration m_userPivotConfiguration;
    /// <summary>
    /// The most recent load task started by Attached; it is null until the first load is started.
    /// </summary>
    Task m_attachTask;


    /// <summary>
    /// The permanent items are added first. SwitchView then starts the asynchronous load, whose
    /// toolbar actions are added as non-permanent items behind them.
    /// </summary>
    public PivotWindowModel(ConnectionAddon addon, FavoriteAppWindow favWindow, IAppParentWindow pwin, int? appId, int viewId, PivotWindowParams para)
    {
        m_toolbarItemsLock = new object();
        m_id = Guid.NewGuid().ToString();

        ToolbarItems = new ObservableCollection<ToolbarItemModel>();

        m_favWindow = favWindow;
        m_parentWindow = pwin;

        ViewId = viewId;
        m_addon = addon;
        m_appId = appId;

        // Without this, changes made to ToolbarItems from the Task.Run thread in Attached would
        // throw, because a bound CollectionView only accepts changes from its own dispatcher
        // thread.
        BindingOperations.EnableCollectionSynchronization(ToolbarItems, m_toolbarItemsLock);

        // A weak handler, so the long-lived connection does not keep this window model alive after
        // the window closes.
        System.Windows.WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(m_addon.ERPConnection, nameof(ERPConnection.Notifications), ERPConnectionNotifications);

        m_changeViewItem = new ToolbarItemModel()
        {
            Name = tr._("Ansicht ändern"),
            IconName = "ViewSwitch",
            IsPermanent = true,
            SubItems = new ToolbarItemModel[] { },
            IsVisible = true,
        };

        AddToolbarItem(m_changeViewItem);

        var reloadItem = new ToolbarItemModel()
        {
            Name = tr._("Neu laden"),
            IconName = "DataInReport",
            IsPermanent = true,
            Command = new DelegateCommand(() => m_model?.ReloadDataSource(), () => m_model?.HasDataChanges ?? false),
            IsVisible = true,
        };

        m_reloadDataItem = reloadItem;

        AddToolbarItem(reloadItem);

        var exportSep = new ToolbarItemModel()
        {
            IsSeparator = true,
            IsPermanent = true,
            IsVisible = true,
        };

        AddToolbarItem(exportSep);

        var saveItem = new ToolbarItemModel()
        {
            Name = tr._("Exportieren"),
            IconName = "SaveToFile",
            IsPermanent = true,
            IsVisible = true,
        };

        var excelopen = new ToolbarItemModel()
        {
            Name = ViewActionHelper.OPEN_IN_EXCEL_ACTION.DisplayName,
            IconName = ViewActionHelper.OPEN_IN_EXCEL_ACTION.IconName,
            IsPermanent = true,
            IsVisible = true,
            Command = new DelegateCommand(() => PerformViewExport(ViewExportType.XLSX, false, true)),
        };

        var excelexp = new ToolbarItemModel()
        {
            Name = ViewActionHelper.EXCEL_EXPORT_ACTION.DisplayName,
            IconName = ViewActionHelper.EXCEL_EXPORT_ACTION.IconName,
            IsPermanent = true,
            IsVisible = true,
            Command = new DelegateCommand(() => PerformViewExport(ViewExportType.XLSX, true, false)),
        };

        var csvexp = new ToolbarItemModel()
        {
            Name = ViewActionHelper.CSV_EXPORT_ACTION.DisplayName,
            IconName = ViewActionHelper.CSV_EXPORT_ACTION.IconName,
            IsPermanent = true,
            IsVisible = true,
            Command = new DelegateCommand(() => PerformViewExport(ViewExportType.CSV, true, false)),
        };

        List<ToolbarItemModel> subitems = new List<ToolbarItemModel>();
        subitems.Add(excelopen);
        subitems.Add(excelexp);
        subitems.Add(csvexp);

        saveItem.SubItems = subitems;

        AddToolbarItem(saveItem);

        var diagItem = new ToolbarItemModel()
        {
            Name = tr._("Diagramm anzeigen"),
            IconName = "Chart",
            IsPermanent = true,
            IsVisible = true,
            Command = new DelegateCommand(ShowChart),
        };

        AddToolbarItem(diagItem);

        // Starts the first load. At this point no layouts have been read yet, so the title gets no
        // layout suffix until the load task sets it again.
        SwitchView(viewId, para);

        InitStatusbar();

        // Created after SwitchView, so RefreshCommand is null while the constructor's load is
        // being started.
        m_refreshCommand = new DelegateCommand(DoRefresh);
    }

    void DoRefresh()
    {
        // Before a load has finished there is nothing to refresh.
        if (Model == null)
        {
            return;
        }
        Reload();
    }

    public static List<PivotWindowModel> ActiveModels
    {
        get { return m_activeModels; }
    }

    public ConnectionAddon Addon
    {
        get { return m_addon; }
    }

    public DelegateCommand RefreshCommand
    {
        get { return m_refreshCommand; }
    }

    public int ViewId
    {
        get;
        private set;
    }

    /// <summary>
    /// Rebuilds the layout menu only when a ViewChanged notification carries a ViewRef equal to the
    /// current view's id as a string. m_view is copied to a local first because a load on another
    /// thread may replace it.
    /// </summary>
    private void ERPConnectionNotifications(object sender, NotificationEventArgs e)
    {
        var view = m_view;

        if (view != null && e.Notifications.Any(n =>
            {
                if (n.Values.ContainsKey("ViewRef"))
                {
                    if (n.Values["ViewRef"] == view.Id.ToString())
                    {
                        return n.Type == NotificationType.ViewChanged;
                    }
                }

                return false;
            }))
        {
            // Passes false so the user's layouts are read again from the view instead of from
            // memory.
            UpdateViewList(false);
        }
    }

    public PivotWindowViewModel Model
    {
        get
        {
            return m_model;
        }
    }

    public IFavoriteAppWindow AppWindow
    {
        get { return m_favWindow; }
    }

    public IAppParentWindow ParentWindow
    {
        get { return m_parentWindow; }
    }

    public ISMEHelperService HelperService
    {
        get { return GetService<ISMEHelperService>(); }
    }

    /// <summary>
    /// Unsubscribes first so the handler runs at most once per subscription. It closes the window
    /// only when a model was loaded, and it logs errors instead of letting them reach the event
    /// source.
    /// </summary>
    void SessionLost(object sender, EventArgs e)
    {
        try
        {
            m_addon.SessionLost -= SessionLost;

            if (m_model != null)
            {
                CloseParentWindow();
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }
    }

    private void CloseParentWindow()
    {
        // When called off the window's thread, Close is marshalled through Invoke. Otherwise it is
        // called directly, but only if the window also implements IParentWindowEx.
        if (m_parentWindow?.InvokeRequired == true)
        {
            m_parentWindow.Invoke(new Action(() => m_parentWindow.Close()));
        }
        else
        {
            (m_parentWindow as IParentWindowEx)?.Close();
        }
    }

    public ObservableCollection<ToolbarItemModel> ToolbarItems
    {
        get;
    }

    /// <summary>
    /// Returns the current load task so callers can await the load; it returns null when no load
    /// has been started.
    /// </summary>
    public Task WaitLoadTask()
    {
        if (m_attachTask == null)
            return null;
        return m_attachTask;
    }

    void Attached()
    {
        // Waits for any earlier load to finish, so two loads never build models at the same time
        // and no older load overwrites m_model. A switch made while waiting starts its own load,
        // which is then waited for as well.
        while (m_attachTask?.IsCompleted == false)
            WaitKeepingDispatcher(m_attachTask);
        // The task is complete here, so Wait does not block; if the task faulted, Wait rethrows
        // its exception on this thread.
        m_attachTask?.Wait();

        // Cleared before a new load so a Destroy made for the previous view does not cancel this
        // one.
        m_detached = false;

        lock (this)
        {
            if (m_attached == false)
            {
                // Only one load runs per attach cycle. Destroy clears m_attached, which lets the
                // next SwitchView start a fresh task.
                m_attachTask = Task.Run(() =>
                {
                    if (m_detached)
                        return;

                    // Subscribed inside the task, so a load that returns early on m_detached
                    // leaves no handler behind; DestroyInternal removes it again.
                    m_addon.ViewChanged += Addon_ViewChanged;

                    lock (this)
                    {
                        // Holding the lock keeps DestroyInternal from disposing m_model while it
                        // is being built.
                        LoadModel();
                    }

                    if (m_view != null)
                    {
                        // Loads the view's culture into the translation cache during the
                        // background load. A null culture code is passed on as null.
                        TranslationCache.GetCulture(m_view.Info.TranslationInfo?.CultureCode);
                    }

                    // If Destroy ran during the load, or LoadModel failed, the new model is
                    // released and no title or toolbar is touched.
                    if (m_detached)
                    {
                        DestroyInternal();
                        return;
                    }

                    if (m_detached)
                    {
                        DestroyInternal();
                        return;
                    }

                    if (m_detached)
                    {
                        DestroyInternal();
                        return;
                    }
                    if (m_detached)
                    {
                        DestroyInternal();
                        return;
                    }
                    // Must run before GetPivotConfiguration below, because that lookup reads the
                    // layout lists this call fills.
                    UpdateViewList(false);

                    String viewName = m_params.DisplayName;
                    PivotViewConfiguration conf = GetPivotConfiguration(m_params.StateId);

                    if (conf != null)
                    {
                        // A stored layout adds its name to the window title, e.g. view "Sales"
                        // with layout "By region" gives "Sales  |  By region".
                        viewName += "  |  " + conf.Name;
                    }

                    m_parentWindow.Title = viewName;
                    m_parentWindow.IconName = m_params.IconName;

                    List<ToolbarItemModel> ti = Model?.ToolbarActions;

                    // The view's own toolbar actions replace all non-permanent items on the UI
                    // thread. Permanent items such as the export menu stay in place.
                    HelperService.Invoke(new Action(() =>
                    {
                        foreach (var m in ToolbarItems.Where(i => !i.IsPermanent).ToArray())
                        {
                            ToolbarItems.Remove(m);
                        }

                        ti?.ForEach(i => AddToolbarItem(i));
                    }));

                    m_attached = true;

                    // Subscribed only after a successful load, so a lost session closes only
                    // windows that have a model.
                    m_addon.SessionLost += SessionLost;
                });
            }
        }
    }

    /// <summary>
    /// Waits for the task while the calling thread's dispatcher keeps processing, so work the task
    /// invokes on this thread can still run.
    /// </summary>
    private static void WaitKeepingDispatcher(Task task)
    {
        var frame = new System.Windows.Threading.DispatcherFrame();
        // Ends the pushed frame on a thread-pool continuation once the task completes, whether it
        // succeeded, faulted or was cancelled; PushFrame then returns.
        task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
        System.Windows.Threading.Dispatcher.PushFrame(frame);
    }

    /// <summary>
    /// Opens the save dialog with the user's layouts and preselects the one currently shown. If the
    /// current layout is a view-defined or default one, the dialog starts in new-view mode.
    /// </summary>
    void SaveView()
    {
        SavePivotViewModel modelView = new SavePivotViewModel();

        modelView.ExistingConfigurations.AddRange(m_userPivotConfiguration.Views);

        modelView.SelectedViewConfiguration = modelView.ExistingConfigurations.FirstOrDefault(c => c.Id == m_params.StateId);
        modelView.NewView = modelView.SelectedViewConfiguration == null;

        SavePivotViewDialog diag = new SavePivotViewDialog();

        diag.DataContext = modelView;

        if (HelperService.HostDialog(diag) == true)
        {
            try
            {
                // Copies the grid's live layout into State before it is cloned, so the saved
                // layout matches what is on screen.
                m_model.SyncStateFromGrid();

                if (modelView.NewView)
                {
                    PivotViewConfiguration toSave = new PivotViewConfiguration();

                    // A new layout gets a fresh GUID as its id, which later becomes the StateId
                    // used to restore it.
                    toSave.Id = Guid.NewGuid().ToString();
                    toSave.Name = modelView.NewViewName;
                    toSave.Configuration = m_model.State.Clone();

                    m_userPivotConfiguration.Views.Add(toSave);
                }
                else
                {
                    modelView.SelectedViewConfiguration.Configuration = m_model.State.Clone();
                }

                ViewUserConfiguration vuc = null;

                // The stored user configuration is parsed and only its Pivot part is replaced, so
                // other parts kept in the same JSON survive. Unreadable JSON is logged and
                // replaced by an empty configuration.
                if (string.IsNullOrEmpty(m_view.Info.UserConfiguration) == false)
                    try
                    {
                        vuc = JsonConvert.DeserializeObject<ViewUserConfiguration>(m_view.Info.UserConfiguration);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }

                if (vuc == null)
                    vuc = new ViewUserConfiguration();

                vuc.Pivot = m_userPivotConfiguration;

                // The save runs asynchronously while a wait window is shown.
                WaitWindow.Show(new Common.WPF.Models.WaitWindowStatus { WaitMessage = tr._("Konfigurationen werden gespeichert.") },
                    m_addon.ERPConnection.SaveUserConfigurationAsync(UserConfigurationType.View, m_view.Actions.ViewRef, JsonConvert.SerializeObject(vuc)), HelperService);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);

                HelperService.ShowMessage(tr._("Konfigurationen konnten nicht gespeichert werden.\n\nDetails: {0}", e.Message),
                    tr._("Fehler"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }

            // Passes true so the menu is rebuilt from the in-memory user layouts just edited, not
            // from the view's stored configuration. It runs even after a failed save.
            UpdateViewList(true);
        }
    }

    void ManageViews()
    {
        // The dialog edits the user's layout list. On confirmation the list is replaced by clones
        // of the dialog's entries and saved the same way as in SaveView.
        ManagePivotViewsModel modelView = new ManagePivotViewsModel(m_userPivotConfiguration.Views);

        ManagePivotViewsDialog diag = new ManagePivotViewsDialog();

        diag.DataContext = modelView;

        if (HelperService.HostDialog(diag) == true)
        {
            try
            {
                ViewUserConfiguration vuc = null;

                if (string.IsNullOrEmpty(m_view.Info.UserConfiguration) == false)
                    try
                    {
                        vuc = JsonConvert.DeserializeObject<ViewUserConfiguration>(m_view.Info.UserConfiguration);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }

                if (vuc == null)
                    vuc = new ViewUserConfiguration();

                // Cloning keeps later edits in the dialog's objects from leaking into the saved
                // configuration.
                m_userPivotConfiguration.Views = modelView.Views.Select(a => a.Clone()).ToList();

                vuc.Pivot = m_userPivotConfiguration;

                WaitWindow.Show(new Common.WPF.Models.WaitWindowStatus { WaitMessage = tr._("Konfigurationen werden gespeichert.") },
                    m_addon.ERPConnection.SaveUserConfigurationAsync(UserConfigurationType.View, m_view.Actions.ViewRef, JsonConvert.SerializeObject(vuc)), HelperService);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);

                HelperService.ShowMessage(tr._("Konfigurationen konnten nicht gespeichert werden.\n\nDetails: {0}", e.Message),
                    tr._("Fehler"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
            }

            UpdateViewList(true);
        }
    }

    /// <summary>
    /// A null configuration means the standard layout. The restore id is "ERP1_" plus the view id,
    /// with "_" plus the layout id added for a stored layout, e.g. "ERP1_12_&lt;id&gt;" or
    /// "ERP1_12".
    /// </summary>
    void SwitchView(PivotViewConfiguration conf)
    {
        string restoreId = "ERP1_" + m_view.Id.ToString();

        if (conf != null)
        {
            restoreId += "_" + conf.Id;
        }

        PivotWindowParams param = new PivotWindowParams()
        {
            DisplayName = m_params.DisplayName,
            IconName = m_params.IconName,
            RestoreId = restoreId,
            RestoreParam = m_params.DisplayName,
            StateId = conf?.Id,
            LoadLastConfig = false
        };

        SwitchView(m_view.Id, param);
    }

    /// <summary>
    /// Rebuilds the "change view" submenu: standard, save as, manage, a separator, the view's
    /// layouts with a Document icon, then another separator and the user's layouts with a
    /// Personalize icon.
    /// </summary>
    void UpdateViewList(bool useExisting)
    {
        List<ToolbarItemModel> subitems = new List<ToolbarItemModel>();

        subitems.Add(new ToolbarItemModel()
        {
            Name = tr._("&Standard"),
            IsVisible = true,
            Command = new DelegateCommand(() => SwitchView(null)),
        });

        subitems.Add(new ToolbarItemModel()
        {
            Name = tr._("Speichern unter"),
            IsVisible = true,
            Command = new DelegateCommand(SaveView),
        });

        subitems.Add(new ToolbarItemModel()
        {
            Name = tr._("Verwalten"),
            IsVisible = true,
            Command = new DelegateCommand(ManageViews),
        });

        subitems.Add(new ToolbarItemModel()
        {
            IsSeparator = true,
        });

        var pivotConfig = TypeHelpers.GetPivotConfiguration(m_view);

        if (pivotConfig != null)
        {
            if (pivotConfig.Views?.Count > 0)
            {
                foreach (var a in pivotConfig.Views)
                {
                    // Each foreach iteration has its own variable a, so each command switches to
                    // its own layout.
                    subitems.Add(new ToolbarItemModel()
                    {
                        Name = a.Name,
                        IconName = "Document",
                        IsVisible = true,
                        Command = new DelegateCommand(() => SwitchView(a)),
                    });
                }
            }
        }

        // Stored even when null, so GetPivotConfiguration then finds no view-defined layouts.
        m_pivotConfiguration = pivotConfig;

        pivotConfig = null;

        if (useExisting)
        {
            pivotConfig = m_userPivotConfiguration;
        }
        else
        {
            pivotConfig = TypeHelpers.GetPivotUserConfiguration(m_view);
        }

        // With no user configuration, an empty one is used so SaveView and ManageViews have a list
        // to add to.
        if (pivotConfig == null)
        {
            pivotConfig = new PivotConfiguration();
        }

        if (pivotConfig.Views.Count > 0)
        {
            var seperator = new ToolbarItemModel()
            {
                IsSeparator = true
            };

            subitems.Add(seperator);

            foreach (var a in pivotConfig.Views)
            {
                subitems.Add(new ToolbarItemModel()
                {
                    Name = a.Name,
                    IconName = "Personalize",
                    IsVisible = true,
                    Command = new DelegateCommand(() => SwitchView(a)),
                });
            }
        }

        m_userPivotConfiguration = pivotConfig;

        m_changeViewItem.SubItems = subitems;

    }

    /// <summary>
    /// Every view or layout change goes through here: the current model is destroyed, the new
    /// parameters are stored and a new load is started.
    /// </summary>
    private void SwitchView(int viewId, PivotWindowParams para)
    {
        Destroy();
        ViewId = viewId;
        m_params = para.Clone();
        string viewName = para.DisplayName;

        // Uses the layout lists from the previous load, so a layout id not found there gives a
        // title without the layout name.
        PivotViewConfiguration conf = GetPivotConfiguration(para.StateId);

        if (conf != null)
        {
            viewName += "  |  " + conf.Name;
        }

        m_parentWindow.Title = viewName;
        m_parentWindow.IconName = para.IconName;

        // A null restore id, or one starting with "ERP1" as built by
        // SwitchView(PivotViewConfiguration), clears the favorite's restore data. Any other
        // restore id and its parameter are stored on the favorite window.
        if (m_params.RestoreId?.StartsWith("ERP1") ?? true)
        {
            m_favWindow.RestoreId = null;
            m_favWindow.RestoreParameters = null;
        }
        else
        {
            m_favWindow.RestoreId = m_params.RestoreId;
            m_favWindow.RestoreParameters = m_params.RestoreParam;
        }

        Attached();
    }

    public string StateId
    {
        get { return m_params.StateId; }
    }
    public string RestoreId
    {
        get { return m_params.RestoreId; }
    }
    public string RestoreParam
    {
        get { return m_params.RestoreParam; }
    }

    /// <summary>
    /// Reloads only when the changed view is the one shown here; ids of other views are ignored.
    /// </summary>
    private void Addon_ViewChanged(object sender, int id)
    {
        if (id == ViewId)
        {
            Reload();
        }
    }

    /// <summary>
    /// Exports the grid in a data-aware format. With askForFile the user picks the path and a
    /// cancelled dialog ends the export; otherwise a unique file name is made in the temp folder.
    /// With openFile the file is started afterwards, and any error is logged and shown in a message
    /// box.
    /// </summary>
    void PerformViewExport(ViewExportType type, bool askForFile, bool openFile)
    {
        if (m_model == null)
            return;

        try
        {
            String filename;

            if (askForFile == true)
            {
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();

                switch (type)
                {
                    case ViewExportType.CSV:
                        {
                            dialog.Filter = tr._("CSV-Dateien (*.csv)") + "|*.csv";
                            break;
                        }
                    case ViewExportType.XLSX:
                        {
                            dialog.Filter = tr._("Excel-Dateien (*.xlsx)") + "|*.xlsx";
                            break;
                        }
                }

                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                filename = dialog.FileName;
            }
            else
            {
                // This value remains only for a type that matches neither case below.
                string suffix = tr._("_Tabelle");

                switch (type)
                {
                    case ViewExportType.CSV:
                        {
                            suffix = ".csv";
                            break;
                        }
                    case ViewExportType.XLSX:
                        {
                            suffix = ".xlsx";
                            break;
                        }
                }

                String tempFileName;

                int tries = 0;

                string dispName = !string.IsNullOrWhiteSpace(m_params.DisplayName) ? UtilityFunctions.SaveUserFilename(m_params.DisplayName) : tr._("[Seite]");

                do
                {
                    // The random number is zero-padded to five digits, e.g. 42 gives "(00042)". A
                    // new name is drawn until no such file exists, for at most 10000 tries.
                    tempFileName = dispName + ".{1}(" + string.Format("{0, 5:D5}", new Random().Next(0, 65535)) + ")" + suffix;
                    tries++;
                }
                while (System.IO.File.Exists(Path.GetTempPath() + tempFileName) && tries < 10000);

                filename = Path.GetTempPath() + tempFileName;
                // Registered as a temp file with the client helper.
                Helper.MelveVo.AddTempFile(filename);
            }

            switch (type)
            {
                case ViewExportType.CSV:
                    {
                        PivotGridCsvExportOptions xlsopts = new PivotGridCsvExportOptions();
                        xlsopts.ExportType = DevExpress.Export.ExportType.DataAware;
                        m_model.PivotGridControl.ExportToCsv(filename, xlsopts);
                        break;
                    }
                case ViewExportType.XLSX:
                    {
                        PivotGridXlsxExportOptions xlsopts = new PivotGridXlsxExportOptions();
                        xlsopts.ExportType = DevExpress.Export.ExportType.DataAware;
                        m_model.PivotGridControl.ExportToXlsx(filename, xlsopts);
                        break;
                    }
            }

            if (openFile == true)
            {
                System.Diagnostics.Process.Start(filename);
            }
        }
        catch (Exception e)
        {
            Logging.WriteException(e);

            HelperService.ShowMessage(e.Message, tr._("Fehler"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
    }

    public void Destroy()
    {
        // Set before taking the lock, so a running load task sees it at its next check even while
        // LoadModel holds the lock.
        m_detached = true;

        m_addon.SessionLost -= SessionLost;

        lock (this)
        {
            DestroyInternal();
        }
    }

    /// <summary>
    /// Unsubscribes ViewChanged and lets the model run OnLeaving before it is disposed. m_attached
    /// is reset so the next Attached starts a new load. It can be called from Destroy and from the
    /// load task; when no model is loaded, it only unsubscribes and resets the flag.
    /// </summary>
    void DestroyInternal()
    {
        lock (this)
        {
            m_addon.ViewChanged -= Addon_ViewChanged;

            if (m_model != null)
            {
                m_model.OnLeaving();
                m_model.Dispose();
                m_model = null;
            }

            m_attached = false;
        }
    }

    /// <summary>
    /// An empty id or the layout already shown does nothing. An id not found in the view's or the
    /// user's layouts throws, and any other id switches to that layout on the same view.
    /// </summary>
    public void LoadState(String stateId)
    {
        if (string.IsNullOrEmpty(stateId))
            return;

        if (m_params.StateId == stateId)
            return;

        if (GetPivotConfiguration(stateId) == null)
            throw new Exception(tr._("Keine Ansichtskonfiguration '{0}' gefunden.", stateId));

        PivotWindowParams para = m_params.Clone();
        para.StateId = stateId;

        SwitchView(m_view.Id, para);
    }

    /// <summary>
    /// Does nothing before a model exists. The model's own reload runs on the UI thread and is
    /// skipped if the window was destroyed meanwhile. Afterwards m_view is updated from the model
    /// when it has a view, and the non-permanent toolbar items are rebuilt from the model's
    /// actions.
    /// </summary>
    public void Reload()
    {
        if (m_model == null) return;

        HelperService.Invoke(new Action(() =>
        {
            if (m_detached == false)
            {
                m_model.Reload();
            }
        }));

        try
        {
            var view = Model.View;

            if (view != null)
            {
                m_view = view;
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }

        List<ToolbarItemModel> ti = Model.ToolbarActions;

        HelperService.Invoke(new Action(() =>
        {
            foreach (var m in ToolbarItems.Where(i => !i.IsPermanent).ToArray())
            {
                ToolbarItems.Remove(m);
            }

            ti?.ForEach(i => AddToolbarItem(i));
        }));
    }

    /// <summary>
    /// Fetches the view by ViewId and, when prefilter values exist, the view actions filtered by
    /// them. It then builds the grid view model on the helper's UI dispatcher. Any failure,
    /// including an empty result for the view id, is logged and marks the window as detached, so
    /// the load task destroys what was built and stops.
    /// </summary>
    void LoadModel()
    {
        try
        {
            m_view = m_addon.ERPConnection.GetViews([ViewId]).First();
            ERPViewActions actions = null;

            if (m_params.PrefilterState?.Any() == true)
            {
                Tuple<ERPViewActions, ERPEntity> result = m_addon.ERPConnection.GetFilteredViewActions(m_view.Actions.ViewRef, m_params.PrefilterState);
                // A null result leaves actions null for the view model.
                actions = result?.Item1;
            }

            m_model = new PivotWindowViewModel(m_addon, HelperService.ThreadDispatcher, m_view, m_params.Filter, m_params.StateId, m_params.LoadLastConfig, m_params.SaveConfig, actions);

            m_model.ParentViewModel = this;

            if (m_params.ShowPrefilter != null)
            {
                m_model.ShowPrefilter = (bool)m_params.ShowPrefilter;
            }

            RaisePropertyChanged(nameof(Model));
        }
        catch (Exception e)
        {
            Logging.WriteException(e);

            m_detached = true;
        }
    }

    /// <summary>
    /// Inserts before the first item whose OrderIndex is larger when that index is above zero; in
    /// any other case the item is appended at the end.
    /// </summary>
    void AddToolbarItem(ToolbarItemModel model)
    {
        ToolbarItemModel item = model;

        int idx = ToolbarItems.FindIndex(a => a.OrderIndex > item.OrderIndex);

        if (idx > 0)
        {
            ToolbarItems.Insert(idx, item);
        }
        else
        {
            ToolbarItems.Add(item);
        }
    }

    public void SaveState()
    {
    }

    public IStatusBarItem StatusbarContent
    {
        // Stored through the base class's property storage, which raises change notification for
        // bindings.
        get { return GetValue<IStatusBarItem>(); }
        set { SetValue(value); }
    }

    void InitStatusbar()
    {
        StatusbarContent = new ConnectionInfoStatusBarItem(m_addon.Connection);
    }

    /// <summary>
    /// Opens a chart dialog from the current pivot state and chart data source. The model's
    /// HasSelectionEffective is bound to the chart's HasSelection, so the chart follows selection
    /// changes until the dialog closes and the binding is removed.
    /// </summary>
    async void ShowChart()
    {
        var vm = new PivotChartViewModel(m_model.State, null);

        vm.DateTimeMeasureUnit = m_model.PivotGridControl.DateTimeMeasureUnit;
        vm.DataSource = m_model.PivotGridControl.ChartDataSource;

        var chartWindowModel = new Chart.Models.ChartWindowModel();
        chartWindowModel.Model = vm;
        chartWindowModel.HasSelection = !m_model.PivotGridControl.Selection.IsEmpty;

        m_model.BindProperty(nameof(PivotWindowViewModel.HasSelectionEffective), chartWindowModel, nameof(Chart.Models.ChartWindowModel.HasSelection));
        var dialog = new Chart.Views.ChartWindow();

        try
        {
            // Setting Owner can throw InvalidOperationException; then the chart is not shown, and
            // the error is written to the debug log.
            dialog.Owner = HelperService.CurrentWindow;
        }
        catch (InvalidOperationException ex)
        {
            Logging.WriteDebug(ex.Message);
            return;
        }

        dialog.DataContext = chartWindowModel;
        System.Windows.Documents.AdornerDecorator adorner = HelperService.GetParentOfType<System.Windows.Documents.AdornerDecorator>();

        if (adorner != null)
        {
            // Starting at an adorner tagged "SMEWindowAdorners", the loop walks up through tagged
            // ancestors and stops at the first parent adorner without that tag, which is then
            // used. It also stops at the last tagged adorner when no parent adorner exists.
            if (adorner.Tag?.ToString() == "SMEWindowAdorners")
            {
                while (true)
                {
                    System.Windows.Documents.AdornerDecorator nextLevel = adorner.GetParentOfType<System.Windows.Documents.AdornerDecorator>();

                    if (nextLevel == null)
                        break;

                    adorner = nextLevel;

                    String TabOrWindow = adorner.Tag?.ToString();

                    if (TabOrWindow != "SMEWindowAdorners")
                        break;
                }
            }
        }

        await dialog.ShowDialog(SME.GUI.Views.AppWindow.GetParentWindow(HelperService), adorner);

        // Cleared after the dialog closes, so the closed window no longer references the chart
        // model.
        dialog.DataContext = null;

        m_model.UnbindProperty(nameof(PivotWindowViewModel.HasSelectionEffective), chartWindowModel);
    }

    /// <summary>
    /// Returns null for an empty id. The view's own layouts are searched before the user's, so a
    /// view layout wins when both have the same id.
    /// </summary>
    PivotViewConfiguration GetPivotConfiguration(String id)
    {
        if (string.IsNullOrEmpty(id))
            return null;


        var ret = m_pivotConfiguration?.Views?.FirstOrDefault(a => a.Id == id);

        if (ret == null)
        {
            ret = m_userPivotConfiguration?.Views?.FirstOrDefault(a => a.Id == id);
        }

        return ret;
    }
}
