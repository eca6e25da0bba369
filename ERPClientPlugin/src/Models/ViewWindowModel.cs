/*
 * Drives one ERP table view window. It loads a view's TableViewModel on a background task and
 * hosts the resulting ERPTableView inside a ViewLoadingContainer. It keeps a toolbar, a document
 * preview pane and a status bar in step with that view. Every load goes through SwitchView: it
 * tears down the current view with Destroy, copies the ViewWindowParams into fields and calls
 * Attached, whose task runs LoadModel, builds the grid control on the UI dispatcher and then
 * replaces the non-permanent toolbar items with the model's actions. Destroy sets m_detached,
 * which is checked between loading steps so that a view abandoned mid-load is torn down by
 * DestroyInternal. Grid selection changes feed the preview pane through a one-slot semaphore, and
 * the preview layout is stored per connection URI and view id through ConfigHelper.
 */
#nullable disable
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Data.Extensions;
using DevExpress.Data.Filtering;
using DevExpress.Export;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using DevExpress.XtraPrinting;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using tr = MelnoTec.Common.tr;
using Orientation = System.Windows.Controls.Orientation;
using IMenuItem = MelnoTec.ERP.Connection.IMenuItem;
#nullable enable

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
  internal class ViewWindowModel : ViewModelBase
  {
    /// <summary>
    /// Lock object registered for ToolbarItems through WPF collection synchronization, because
    /// toolbar items are added and removed from the background attach task as well as the UI
    /// thread.
    /// </summary>
    private object m_toolbarItemsLock = new object();
    private ERPTableView? m_viewCtrl = null;
    private TableViewModel? m_model = null;
    private ToolbarItemModel? m_changeViewItem;
    /// <summary>
    /// The separator and the preview menu entry are always shown or hidden together by
    /// UpdatePreviewState.
    /// </summary>
    private ToolbarItemModel m_changePreviewSeparatorItem;
    private ToolbarItemModel m_changePreviewItem;
    private FilterWarningStatusBarItem? m_filterWarning;
    private string m_displayName = string.Empty;
    private string m_iconName = string.Empty;
    private string? m_actionName = null;
    /// <summary>
    /// Initial action settings are copied from ViewWindowParams in SwitchView. They are consumed by
    /// ExecuteInitialAction once the grid control has raised Loaded.
    /// </summary>
    private bool m_DoSelection = false;
    private string? m_actionParam = null;
    private bool m_selectEntites = false;
    private string? m_selectionFilter = null;
    private Func<EntityEditModel, Task, WaitWindowStatus, bool>? m_callback = null;
    private string m_filter = string.Empty;
    /// <summary>
    /// Null means the caller made no choice. LoadModel treats a missing ShowFilter as false and
    /// applies ShowPrefilter only when it has a value.
    /// </summary>
    private bool? m_showFilter = new bool?();
    private bool? m_showPrefilter = new bool?();
    private bool m_saveView = false;
    private ERPView? m_view = null;
    private int? m_appId = new int?();
    private ConnectionAddon m_addon;
    /// <summary>
    /// Destroy and a failed LoadModel set this flag, and Attached clears it; the attach task checks
    /// it between steps and aborts. m_attached is set only when the attach task ran to its end, and
    /// DestroyInternal clears it.
    /// </summary>
    private bool m_detached = false;
    private bool m_attached = false;
    private string m_id = Guid.NewGuid().ToString();
    private string? m_restoreId = null;
    private string? m_restoreParam = null;
    private Dictionary<string, string>? m_prefilterState = null;
    private IAppParentWindow? m_parentWindow;
    private FavoriteAppWindow m_favWindow;
    /// <summary>
    /// Preview wrappers keyed by column FieldName. PreparePreview rebuilds them and
    /// UpdatePreviewsInternal reads them on selection changes.
    /// </summary>
    private ConcurrentDictionary<string, ColumnPreviewWrapper> m_previewItems = new ConcurrentDictionary<string, ColumnPreviewWrapper>();
    /// <summary>
    /// The latest load task. Attached waits on it before starting another load, and Goto chains
    /// onto it.
    /// </summary>
    private Task? m_attachTask = null;
    /// <summary>
    /// Allows one selection-driven preview update at a time, so async updates from quick successive
    /// selections do not interleave.
    /// </summary>
    private SemaphoreSlim m_previewLock = new SemaphoreSlim(1, 1);

    public ViewWindowModel(
      ConnectionAddon addon,
      FavoriteAppWindow favWindow,
      IAppParentWindow? pwin,
      int? appId,
      int viewId,
      ViewWindowParams para)
    {
      this.m_favWindow = favWindow;
      this.m_parentWindow = pwin;
      this.ViewId = viewId;
      this.m_addon = addon;
      this.m_appId = appId;
      // Registers ToolbarItems with WPF collection synchronization, using m_toolbarItemsLock as
      // the lock object.
      BindingOperations.EnableCollectionSynchronization(this.ToolbarItems, this.m_toolbarItemsLock);
      // A weak handler keeps the long-lived connection from holding this model alive; matching
      // notifications rebuild the view switch menu.
      WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(this.m_addon.ERPConnection, w.bcm(-643554989), new EventHandler<NotificationEventArgs>(this.ERPConnectionNotifications));
      // Permanent view switch menu. It stays hidden until UpdateViewList finds an application menu
      // to fill it.
      ToolbarItemModel model = new ToolbarItemModel()
      {
        Name = tr._(w.bcm(-643500158)),
        IconName = w.bcm(-643542397),
        IsPermanent = true,
        SubItems = new ToolbarItemModel[0],
        IsVisible = false
      };
      this.m_changeViewItem = model;
      this.AddToolbarItem(model);
      // Separator and preview menu both use OrderIndex 100. The UpdatePreviewState call below
      // hides them while no previewable view is loaded.
      model = new ToolbarItemModel()
      {
        Name = w.bcm(-643512677),
        OrderIndex = 100,
        IsSeparator = true,
        IsPermanent = true
      };
      this.m_changePreviewSeparatorItem = model;
      this.AddToolbarItem(model);
      this.m_changePreviewItem = model = new ToolbarItemModel()
      {
        Name = tr._(w.bcm(-643454663)),
        IconName = w.bcm(-643473973),
        OrderIndex = 100,
        SubItems = new ToolbarItemModel[3]
        {
          new ToolbarItemModel()
          {
            // The three entries set PreviewMode to 2 (vertical), 1 (horizontal) and 0 (hidden).
            // Each saves the layout at once so the choice is kept for this view.
            Name = tr._(w.bcm(-643473987)),
            IconName = null,
            Command = new DelegateCommand(() =>
            {
              this.PreviewMode = 2;
              this.SaveState();
            })
          },
          new ToolbarItemModel()
          {
            Name = tr._(w.bcm(-643474014)),
            IconName = null,
            Command = new DelegateCommand(() =>
            {
              this.PreviewMode = 1;
              this.SaveState();
            })
          },
          new ToolbarItemModel()
          {
            Name = tr._(w.bcm(-643474019)),
            IconName = null,
            Command = new DelegateCommand(() =>
            {
              this.PreviewMode = 0;
              this.SaveState();
            })
          }
        },
        IsPermanent = true
      };
      this.AddToolbarItem(model);
      // Default layout used before any saved configuration: a horizontal preview with a 60:40 star
      // split between grid and preview. UpdatePreviewState may replace it.
      this.ShowPreview = true;
      this.PreviewOrientation = Orientation.Horizontal;
      this.ContentWidthFactor = new GridLength(60.0, GridUnitType.Star);
      this.ContentHeightFactor = new GridLength(60.0, GridUnitType.Star);
      this.PreviewWidthFactor = new GridLength(40.0, GridUnitType.Star);
      this.PreviewHeightFactor = new GridLength(40.0, GridUnitType.Star);
      this.UpdatePreviewState();
      // Starts loading the first view. This returns before the model exists, because Attached runs
      // the load on a background task.
      this.SwitchView(viewId, para);
      // The controller is created here only when preview support exists; PreparePreview creates it
      // later if it is still missing.
      if (Helper.MelveVo.HasPreviewSupport())
      {
        this.PreviewController = Helper.MelveVo.GetPreviewController(pwin);
        this.PreviewController.InfoText = tr._(w.bcm(-643562942));
      }
      this.InitStatusbar();
      this.RefreshCommand = new DelegateCommand(new Action(this.DoRefresh));
    }

    public static List<ViewWindowModel> ActiveModels { get; } = new List<ViewWindowModel>();

    public ConnectionAddon Addon => this.m_addon;

    public DelegateCommand RefreshCommand { get; }

    public int ViewId { get; private set; }

    private void DoRefresh()
    {
      if (this.Model == null || this.Model.InEdit)
        return;
      this.Reload();
    }

    public IFavoriteAppWindow AppWindow => this.m_favWindow;

    public IAppParentWindow ParentWindow => this.m_parentWindow;

    public ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

    /// <summary>
    /// Rebuilds the view switch menu when any notification has type Command or ViewStructure; other
    /// notification types are ignored.
    /// </summary>
    private void ERPConnectionNotifications(object sender, NotificationEventArgs e)
    {
      if (!e.Notifications.Any<Notification>(a => a.Type == NotificationType.Command || a.Type == NotificationType.Command || a.Type == NotificationType.ViewStructure))
        return;
      this.UpdateViewList();
    }

    public ViewLoadingContainer Control
    {
      get => this.GetValue<ViewLoadingContainer>(w.bcm(-643558429));
      set => this.SetValue<ViewLoadingContainer>(value, w.bcm(-643558429));
    }

    public TableViewModel? Model => this.m_model;

    /// <summary>
    /// Unsubscribes itself first, so it runs once per attach; Attached subscribes it again at the
    /// end of each load. With no model nothing happens. Otherwise the window closes at once, or,
    /// while an editor is open, after that editor closes through SessionLostEditorClosed.
    /// </summary>
    private void SessionLost(object? sender, EventArgs e)
    {
      try
      {
        this.m_addon.SessionLost -= new EventHandler(this.SessionLost);
        if (this.m_model == null)
          return;
        if (!this.m_model.InEdit)
        {
          this.CloseParentWindow();
        }
        else
        {
          // Removing before adding keeps a single subscription when the session is lost more than
          // once during one edit.
          this.m_model.EditorClosed -= new EventHandler(this.SessionLostEditorClosed);
          this.m_model.EditorClosed += new EventHandler(this.SessionLostEditorClosed);
        }
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
      }
    }

    private void SessionLostEditorClosed(object? sender, EventArgs e)
    {
      this.m_model.EditorClosed -= new EventHandler(this.SessionLostEditorClosed);
      this.CloseParentWindow();
    }

    /// <summary>
    /// Closes directly when no marshalling is needed, otherwise on the parent window's own thread.
    /// A null parent window takes the direct branch, where the null-conditional call does nothing.
    /// </summary>
    private void CloseParentWindow()
    {
      if (this.m_parentWindow == null || !this.m_parentWindow.InvokeRequired)
        ((IParentWindowEx) this.m_parentWindow)?.Close();
      else
        this.m_parentWindow.Invoke(() => this.m_parentWindow.Close());
    }

    public ObservableCollection<ToolbarItemModel> ToolbarItems { get; } = new ObservableCollection<ToolbarItemModel>();

    /// <summary>
    /// Returns the current load task, or null when no load has been started. Callers can wait on it
    /// to know that the grid control has been created.
    /// </summary>
    public Task? WaitLoadTask()
    {
      if (this.m_attachTask == null)
        return null;
      return this.m_attachTask;
    }

    private void Attached()
    {
      // Waiting here keeps two load tasks from running at once when views are switched quickly.
      this.m_attachTask?.Wait();
      this.m_detached = false;
      lock (this)
      {
        // A Destroy during an edit may have hooked model_EditorClosed to tear down later. Removing
        // the hook means closing that editor no longer runs DestroyInternal.
        if (this.m_model != null)
          this.m_model.EditorClosed -= new EventHandler(this.model_EditorClosed);
        // Only one load per attach: m_attached stays true until DestroyInternal resets it.
        if (this.m_attached)
          return;
        this.m_attachTask = Task.Run(() =>
        {
          // m_detached is rechecked after each slow step. Once Destroy has run, the task stops and
          // tears down whatever it built.
          if (this.m_detached)
            return;
          // Subscribed on each attach and removed again in DestroyInternal.
          this.m_addon.ViewChanged += new EventHandler<int>(this.Addon_ViewChanged);
          lock (this)
            this.LoadModel();
          // The view's culture is resolved here and applied to the UI thread before the grid
          // control is created, so the control is built under that culture.
          CultureInfo cultureInfo = null;
          if (this.m_view != null)
            cultureInfo = TranslationCache.GetCulture(this.m_view.Info.TranslationInfo?.CultureCode);
          if (this.m_detached)
          {
            this.DestroyInternal();
            return;
          }
          if (this.m_detached)
          {
            this.DestroyInternal();
            return;
          }
          // The grid control must be created on the container's dispatcher thread. ViewCtrlLoaded
          // runs the initial action once the control has loaded.
          this.Control.Dispatcher.Invoke(() =>
          {
            if (this.m_detached)
              return;
            if (cultureInfo != null)
              Thread.CurrentThread.CurrentCulture = cultureInfo;
            this.Control.ContentElement = (this.m_viewCtrl = new ERPTableView(this.m_model));
            this.m_viewCtrl.Loaded += new RoutedEventHandler(this.ViewCtrlLoaded);
          });
          if (this.m_detached)
          {
            this.DestroyInternal();
            return;
          }
          // Runs once for the new model, so previews and command states match the initial
          // selection.
          this.GridSelectionChanged(this, EventArgs.Empty);
          if (this.m_detached)
          {
            this.DestroyInternal();
            return;
          }
          this.UpdateViewList();
          List<ToolbarItemModel>? toolbarActions = this.Model?.ToolbarActions;
          // Removes every non-permanent toolbar item and adds the model's actions on the UI
          // thread. The permanent view switch, separator and preview entries stay.
          this.HelperService.Invoke(() =>
          {
            foreach (ToolbarItemModel toolbarItem in this.ToolbarItems.ToArray<ToolbarItemModel>().Where<ToolbarItemModel>(a => !a.IsPermanent))
              this.ToolbarItems.Remove(toolbarItem);
            toolbarActions?.ForEach(i => this.AddToolbarItem(i));
          });
          // Marks the load complete. This also enables the view switch commands, whose CanExecute
          // reads m_attached.
          this.m_attached = true;
          this.m_addon.SessionLost += new EventHandler(this.SessionLost);
        });
      }
    }

    /// <summary>
    /// Builds the view switch menu only for windows opened from an application. It uses the cached
    /// view structure when present and fetches it otherwise. Applications with any menu flagged
    /// ShowOldMenu get the view group tree, the others the menu tree. A null result hides the menu
    /// entry.
    /// </summary>
    private void UpdateViewList()
    {
      IEnumerable<ToolbarItemModel> toolbarItemModels = null;
      if (this.m_appId.HasValue)
      {
        ERPViewStructure erpViewStructure = this.Addon.RootItem.ViewStructure ?? this.Addon.ERPConnection.GetViewStructure();
        ERPApplication erpApplication = erpViewStructure.Applications.FirstOrDefault<ERPApplication>(a => a.Id == this.m_appId.Value);
        if (erpApplication != null)
        {
          if (erpApplication.Menu.Any<IERPMenu>(a => a.ShowOldMenu))
            toolbarItemModels = this.BuildViewTree(erpViewStructure, erpApplication.RootViewGroup.Id);
          else
            toolbarItemModels = this.BuildMenuTree(erpViewStructure, erpApplication.Menu);
        }
      }
      if (toolbarItemModels != null)
      {
        this.m_changeViewItem.SubItems = toolbarItemModels;
        this.m_changeViewItem.IsVisible = true;
      }
      else
        this.m_changeViewItem.IsVisible = false;
    }

    /// <summary>
    /// Handles the first Loaded event of the grid control. It focuses the search box, starts the
    /// initial action off the UI thread, and unsubscribes so later Loaded events do not repeat it.
    /// </summary>
    private void ViewCtrlLoaded(object sender, RoutedEventArgs e)
    {
      if (!(sender is ERPTableView erpTableView1))
        return;
      erpTableView1.Grid?.view?.SearchControl?.Focus();
      Task.Run(() => this.ExecuteInitialAction());
      erpTableView1.Loaded -= new RoutedEventHandler(this.ViewCtrlLoaded);
    }

    private void ExecuteInitialAction()
    {
      this.ExecuteAction(this.m_actionName, this.m_DoSelection, this.m_actionParam, this.m_selectEntites, this.m_selectionFilter, this.m_callback);
    }

    /// <summary>
    /// Convenience overload that always passes doSelection as true.
    /// </summary>
    public void ExecuteAction(
      string? actionName,
      string? actionParam,
      bool selectEntities,
      string? selectionFilter,
      Func<EntityEditModel, Task, WaitWindowStatus, bool> callback = null)
    {
      this.ExecuteAction(actionName, true, actionParam, selectEntities, selectionFilter, callback);
    }

    /// <summary>
    /// With selectEntities set, this queries the whole view, optionally narrowed by a criteria
    /// filter, and accepts at most 250 rows; more rows abort with a message. An empty result ends
    /// the call silently. The action, or a selection when no action name is given, then runs on the
    /// model's dispatcher.
    /// </summary>
    public void ExecuteAction(
      string? actionName,
      bool doSelection,
      string? actionParam,
      bool selectEntities,
      string? selectionFilter,
      Func<EntityEditModel, Task, WaitWindowStatus, bool> callback = null)
    {
      try
      {
        ERPViewEntity[] selectedEntities = null;
        if (selectEntities)
        {
          try
          {
            QueryableResult queryableResult = this.m_addon.ERPConnection.GetViewQuerable(this.Model.View.Info, this.Model.View.Actions.ViewRef, null, true);
            IQueryable<ERPViewEntity> queryable = (IQueryable<ERPViewEntity>) queryableResult.Queryable;
            if (!string.IsNullOrEmpty(selectionFilter))
            {
              // The filter string is parsed as a DevExpress criteria and passed through
              // GridDateFilterSubstitutor with the addon's custom filter functions before it
              // narrows the query.
              CriteriaOperator columns = GridDateFilterSubstitutor.Substitute(CriteriaOperator.Parse(selectionFilter), this.m_addon?.CustomFilterFunctions);
              queryable = (IQueryable<ERPViewEntity>) DataSourceHelpers.GetFilteredDataService(queryableResult, columns, null);
            }
            // Counting before materialising avoids loading a large result. A filter matching 251
            // rows fails here, and nothing is selected or executed.
            if (queryable.Count<ERPViewEntity>() > 250)
              throw new Exception(tr._(w.bcm(-643474047)));
            selectedEntities = queryable.ToArray<ERPViewEntity>();
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
            this.HelperService.ShowMessage(tr._(w.bcm(-643474112), ex.Message));
            return;
          }
        }
        if (selectEntities && !selectedEntities.Any<ERPViewEntity>())
          return;
        this.Model.Dispatcher.BeginInvoke(() =>
        {
          // With an action name, the selected entities go to the model's ExecuteAction; they are
          // null when selectEntities is false. Without an action name, the found entities are
          // selected by key, or the first row is selected when no query was made.
          if (!string.IsNullOrWhiteSpace(actionName))
          {
            this.Model?.ExecuteAction(actionName, doSelection, actionParam, selectedEntities, callback);
          }
          else
          {
            if (selectedEntities != null)
              this.Model?.SelectByKey(w.bcm(-643540534), true, selectedEntities.Select<ERPViewEntity, object>(a => a.__Id).ToArray<object>());
            else
              this.Model?.SelectFirstRow();
          }
        });
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
      }
    }

    /// <summary>
    /// Turns each menu into a node holding its non-empty groups, and drops menus that yield none.
    /// With exactly one resulting menu its groups are returned directly, removing one level. With
    /// none, null hides the menu.
    /// </summary>
    private IEnumerable<ToolbarItemModel> BuildMenuTree(
      ERPViewStructure viewStruct,
      IERPMenu[] menus)
    {
      List<ToolbarItemModel> source = new List<ToolbarItemModel>();
      foreach (IERPMenu menu in menus)
      {
        IEnumerable<ToolbarItemModel> toolbarItemModels = this.BuildMenuGroupTree(viewStruct, menu.Groups);
        if (toolbarItemModels != null)
          source.Add(new ToolbarItemModel()
          {
            Name = menu.Name,
            IconName = menu.Icon,
            SubItems = toolbarItemModels
          });
      }
      if (!source.Any<ToolbarItemModel>())
        return null;
      return source.Count != 1 ? (IEnumerable<ToolbarItemModel>) source : source[0].SubItems.OfType<ToolbarItemModel>();
    }

    /// <summary>
    /// Maps each group to a node of its usable items and skips groups that yield no items. A null
    /// Items array counts as empty.
    /// </summary>
    private IEnumerable<ToolbarItemModel> BuildMenuGroupTree(
      ERPViewStructure viewStruct,
      IMenuGroup[] groups)
    {
      List<ToolbarItemModel> source = new List<ToolbarItemModel>();
      foreach (IMenuGroup group in groups)
      {
        IEnumerable<ToolbarItemModel> toolbarItemModels = this.BuildMenuItemTree(viewStruct, group.Items ?? Array.Empty<IMenuItem>());
        if (toolbarItemModels != null)
          source.Add(new ToolbarItemModel()
          {
            Name = group.Name,
            IconName = w.bcm(-643445608),
            SubItems = toolbarItemModels
          });
      }
      if (!source.Any<ToolbarItemModel>())
        return null;
      return source;
    }

    /// <summary>
    /// Keeps only items that name a view found in the structure and carry no view action. Each
    /// becomes a command that saves the current preview layout and switches this window to that
    /// view. The command is enabled only while a view is attached.
    /// </summary>
    private IEnumerable<ToolbarItemModel> BuildMenuItemTree(
      ERPViewStructure viewStruct,
      IMenuItem[] items)
    {
      List<ToolbarItemModel> source = new List<ToolbarItemModel>();
      foreach (IMenuItem viewItem in items)
      {
        if (!string.IsNullOrEmpty(viewItem.ViewName))
        {
          ERPView view = Helper.GetView(viewStruct, viewItem.AppName, viewItem.ViewName);
          if (view != null && string.IsNullOrEmpty(viewItem.ViewAction))
          {
            // The restore id combines the view id with fixed text. SwitchView decides from its
            // prefix whether the favorite window keeps it.
            string restoreId = w.bcm(-643474132) + view.Id.ToString() + w.bcm(-643506148);
            source.Add(new ToolbarItemModel()
            {
              Name = viewItem.Name,
              IconName = viewItem.Icon,
              Command = new DelegateCommand(() =>
              {
                this.SaveState();
                this.SwitchView(view.Id, new ViewWindowParams()
                {
                  DisplayName = viewItem.Name,
                  RestoreId = restoreId,
                  IconName = this.m_iconName
                });
              }, () => this.m_attached)
            });
          }
        }
      }
      if (!source.Any<ToolbarItemModel>())
        return null;
      return source;
    }

    /// <summary>
    /// Recursively collects the child groups of parentId. Groups that point at a view become switch
    /// commands, except the view now shown and hidden groups. Groups without a view recurse and are
    /// dropped when their subtree is empty, so null means there is nothing to show.
    /// </summary>
    private IEnumerable<ToolbarItemModel> BuildViewTree(
      ERPViewStructure viewStruct,
      int parentId)
    {
      ERPViewGroup[] array = viewStruct?.ViewGroups.Where<ERPViewGroup>(a => a.ParentId == parentId).ToArray<ERPViewGroup>();
      if (array == null || array.Length == 0)
        return null;
      List<ToolbarItemModel> source = new List<ToolbarItemModel>();
      foreach (ERPViewGroup viewGroup in array)
      {
        int? viewId = viewGroup.ViewId;
        int currentViewId = this.ViewId;
        // Skips the group whose ViewId equals the current ViewId; the & with HasValue makes a null
        // ViewId never match.
        if (!(viewId.GetValueOrDefault() == currentViewId & viewId.HasValue) && !viewGroup.Flags.HasFlag(ERPViewFlags.Hidden))
        {
          viewId = viewGroup.ViewId;
          if (viewId.HasValue)
          {
            source.Add(new ToolbarItemModel()
            {
              Name = viewGroup.DisplayName,
              IconName = w.bcm(-643542397),
              Command = new DelegateCommand(() =>
              {
                this.SaveState();
                this.SwitchView(viewGroup.ViewId.Value, new ViewWindowParams()
                {
                  DisplayName = viewGroup.DisplayName,
                  RestoreId = string.Concat(w.bcm(-643444748), viewGroup.Id.ToString()),
                  IconName = this.m_iconName
                });
              }, () => this.m_attached)
            });
          }
          else
          {
            IEnumerable<ToolbarItemModel> toolbarItemModels = this.BuildViewTree(viewStruct, viewGroup.Id);
            if (toolbarItemModels != null)
              source.Add(new ToolbarItemModel()
              {
                Name = viewGroup.DisplayName,
                IconName = w.bcm(-643445608),
                SubItems = toolbarItemModels
              });
          }
        }
      }
      if (!source.Any<ToolbarItemModel>())
        return null;
      // Leaf entries sort before folders, each ordered by Name. For example, Zeta (view), Alpha
      // (folder) and Beta (view) sort to Beta, Zeta, Alpha.
      source.Sort((a, b) =>
      {
        int rankA = a.SubItems == null || !a.SubItems.Any<IToolbarItem>() ? 0 : 1;
        int rankB = b.SubItems == null || !b.SubItems.Any<IToolbarItem>() ? 0 : 1;
        if (rankA != rankB)
          return rankA == 0 ? -1 : 1;
        return a.Name.CompareTo(b.Name);
      });
      return source;
    }

    /// <summary>
    /// Tears down the current view, shows a fresh loading container and copies every load parameter
    /// into fields before Attached starts the load.
    /// </summary>
    private void SwitchView(int viewId, ViewWindowParams para)
    {
      this.Destroy();
      this.Control = new ViewLoadingContainer()
      {
        Message = tr._(w.bcm(-643554971))
      };
      this.Control.ContentElement = null;
      this.ViewId = viewId;
      this.m_actionName = para.ActionName;
      this.m_DoSelection = para.DoSelection;
      this.m_actionParam = para.ActionParam;
      this.m_selectEntites = para.SelectEntities;
      this.m_callback = para.Callback;
      this.m_selectionFilter = para.SelectionFilter;
      this.m_showFilter = para.ShowFilter;
      this.m_showPrefilter = para.ShowPrefilter;
      // Saving the view configuration defaults to true when SaveConfig is unset.
      this.m_saveView = para.SaveConfig ?? true;
      this.m_filter = para.Filter;
      this.m_displayName = para.DisplayName;
      this.m_iconName = para.IconName;
      this.m_parentWindow.Title = this.m_displayName;
      this.m_parentWindow.IconName = this.m_iconName;
      this.m_prefilterState = para.PrefilterState;
      this.m_restoreId = para.RestoreId;
      this.m_restoreParam = para.RestoreParam;
      // Restore ids with this prefix are not kept on the favorite window, so its restore data is
      // cleared. Any other id and its parameters are stored there.
      if (this.m_restoreId.StartsWith(w.bcm(-643474160)))
      {
        this.m_favWindow.RestoreId = null;
        this.m_favWindow.RestoreParameters = null;
      }
      else
      {
        this.m_favWindow.RestoreId = this.m_restoreId;
        this.m_favWindow.RestoreParameters = this.m_restoreParam;
      }
      this.Attached();
    }

    public string? RestoreId => this.m_restoreId;

    public string? RestoreParam => this.m_restoreParam;

    /// <summary>
    /// Reloads only when the addon reports a change to the view id this window shows.
    /// </summary>
    private void Addon_ViewChanged(object? sender, int id)
    {
      if (id != this.ViewId)
        return;
      this.Reload();
    }

    /// <summary>
    /// Both export methods do nothing while no grid control exists.
    /// </summary>
    public void ExportToCsv(string filename)
    {
      if (this.m_viewCtrl?.Grid == null)
        return;
      this.m_viewCtrl.Grid.view.ExportToCsv(filename);
    }

    /// <summary>
    /// CustomizeExportCell is hooked only for the duration of this export, so the handler does not
    /// stay attached to the options afterwards.
    /// </summary>
    public void ExportToXlsx(string filename)
    {
      if (this.m_viewCtrl?.Grid == null)
        return;
      XlsxExportOptionsEx options = new XlsxExportOptionsEx();
      options.CustomizeCell += new CustomizeCellEventHandler(this.CustomizeExportCell);
      this.m_viewCtrl.Grid.view.ExportToXlsx(filename, options);
      options.CustomizeCell -= new CustomizeCellEventHandler(this.CustomizeExportCell);
    }

    /// <summary>
    /// Data cells are top aligned. String values containing a carriage return are rewritten with a
    /// regular expression and wrapped; a failing replacement is logged and the value keeps its
    /// original text but is still wrapped. Setting Handled applies this formatting.
    /// </summary>
    private void CustomizeExportCell(CustomizeCellEventArgs e)
    {
      if (e.AreaType == SheetAreaType.DataArea)
      {
        DevExpress.Export.Xl.XlCellAlignment alignment = new DevExpress.Export.Xl.XlCellAlignment()
        {
          VerticalAlignment = DevExpress.Export.Xl.XlVerticalAlignment.Top
        };
        if (e.Value is string input && input.Contains<char>('\r'))
        {
          try
          {
            e.Value = Regex.Replace(input, w.bcm(-643546083), w.bcm(-643546109));
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
          }
          alignment.WrapText = true;
        }
        e.Formatting.Alignment = alignment;
        e.Handled = true;
      }
    }

    /// <summary>
    /// Marks the window detached so a running load stops, then tears down at once. While an editor
    /// is open, teardown waits until that editor closes, through model_EditorClosed.
    /// </summary>
    public void Destroy()
    {
      this.m_detached = true;
      this.m_addon.SessionLost -= new EventHandler(this.SessionLost);
      lock (this)
      {
        if (this.m_model?.InEdit ?? false)
        {
          this.m_model.EditorClosed -= new EventHandler(this.model_EditorClosed);
          this.m_model.EditorClosed += new EventHandler(this.model_EditorClosed);
        }
        else
          this.DestroyInternal();
      }
    }

    private void model_EditorClosed(object? sender, EventArgs e)
    {
      this.DestroyInternal();
    }

    /// <summary>
    /// Unhooks events, calls OnLeaving and disposes the model, then removes the grid from the
    /// container. Off the UI thread the removal is posted, and it is done only if the container
    /// still shows the torn-down control, so a newer view is not cleared. Resetting m_attached lets
    /// Attached load again.
    /// </summary>
    private void DestroyInternal()
    {
      lock (this)
      {
        this.m_addon.ViewChanged -= new EventHandler<int>(this.Addon_ViewChanged);
        ERPTableView viewInternal = this.m_viewCtrl;
        if (this.m_viewCtrl != null)
          this.m_viewCtrl = null;
        if (this.m_model != null)
        {
          this.m_model.OnLeaving();
          this.m_model.EditorClosed -= new EventHandler(this.model_EditorClosed);
          this.m_model.GridSelectionChanged -= new EventHandler(this.GridSelectionChanged);
          this.m_model.Dispose();
          this.m_model = null;
        }
        if (this.Control != null)
        {
          if (this.Control.Dispatcher.CheckAccess())
          {
            this.Control.ContentElement = null;
          }
          else
          {
            ViewLoadingContainer control = this.Control;
            Task.Run(() => control.Dispatcher.Invoke(() =>
            {
              if (control.ContentElement != viewInternal)
                return;
              control.ContentElement = null;
            }));
          }
          this.Control = null;
          // Raised with the same key the Control property uses, so bindings re-read the now null
          // container.
          this.RaisePropertyChanged(w.bcm(-643558429));
        }
        this.m_attached = false;
      }
    }

    /// <summary>
    /// Reloads the model's data on the UI thread, refreshes m_view and the previews from it, and
    /// replaces the non-permanent toolbar actions in the same way as the end of Attached.
    /// </summary>
    public void Reload()
    {
      if (this.m_model == null)
        return;
      this.Control?.Dispatcher.Invoke(() =>
      {
        if (this.m_detached)
          return;
        this.m_model.Reload(new int?(), false);
      });
      try
      {
        ERPView erpView = this.Model?.View;
        if (erpView != null)
        {
          this.m_view = erpView;
          // The preview rebuild runs on the UI thread under the view's culture.
          this.Control?.Dispatcher.BeginInvoke((Action) (async () =>
          {
            Thread.CurrentThread.CurrentCulture = TranslationCache.GetCulture(this.m_view?.Info?.TranslationInfo?.CultureCode);
            await this.PreparePreview();
          }));
          this.UpdatePreviewState();
        }
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
      }
      List<ToolbarItemModel>? toolbarActions = this.m_model.ToolbarActions;
      this.HelperService.Invoke(() =>
      {
        foreach (ToolbarItemModel toolbarItem in this.ToolbarItems.ToArray<ToolbarItemModel>().Where<ToolbarItemModel>(a => !a.IsPermanent))
          this.ToolbarItems.Remove(toolbarItem);
        toolbarActions?.ForEach(i => this.AddToolbarItem(i));
      });
    }

    /// <summary>
    /// True only when preview support exists, the view configuration enables ShowPreview, and at
    /// least one document preview column is not marked NoPreview.
    /// </summary>
    private bool CanPreview
    {
      get
      {
        return !Helper.MelveVo.HasPreviewSupport() || !(this.m_model?.View?.Info?.Configuration?.ShowPreview ?? false) ? false : (this.m_model?.DocumentPreviewColumns).Any<IColumnInfo>(c => !PreviewConfig.FromConfig(c.Config).NoPreview);
      }
    }

    /// <summary>
    /// Applies the saved layout, or the 60:40 default, and shows the preview menu entries. Without
    /// CanPreview it hides the pane and both entries. The saved PreviewMode is PreviewMode plus
    /// one: 0 means no saved choice, 1 hidden, 2 horizontal and 3 vertical.
    /// </summary>
    private void UpdatePreviewState()
    {
      if (this.CanPreview)
      {
        MenuViewConfig viewConfig = ConfigHelper.GetViewConfig(this.m_addon.Connection.URI.ToString(), this.ViewId.ToString());
        if (viewConfig != null && viewConfig.PreviewMode != 0)
        {
          this.ShowPreview = viewConfig.PreviewMode > 1;
          this.PreviewOrientation = viewConfig.PreviewMode != 3 ? Orientation.Horizontal : Orientation.Vertical;
          // Clamps the share to 10 to 90 percent: 95 becomes 90 and 5 becomes 10. A NaN passes
          // through Math.Min and Math.Max and is replaced by 40. A saved 30 gives 70 stars for
          // content and 30 for the preview.
          double widthFactor = Math.Max(10.0, Math.Min(90.0, viewConfig.PreviewWidthFactor));
          if (double.IsNaN(widthFactor))
            widthFactor = 40.0;
          this.ContentWidthFactor = new GridLength(100.0 - widthFactor, GridUnitType.Star);
          this.PreviewWidthFactor = new GridLength(widthFactor, GridUnitType.Star);
          double heightFactor = Math.Max(10.0, Math.Min(90.0, viewConfig.PreviewHeightFactor));
          if (double.IsNaN(heightFactor))
            heightFactor = 40.0;
          this.ContentHeightFactor = new GridLength(100.0 - heightFactor, GridUnitType.Star);
          this.PreviewHeightFactor = new GridLength(heightFactor, GridUnitType.Star);
        }
        else
        {
          this.ShowPreview = true;
          this.PreviewOrientation = Orientation.Horizontal;
          this.ContentWidthFactor = new GridLength(60.0, GridUnitType.Star);
          this.ContentHeightFactor = new GridLength(60.0, GridUnitType.Star);
          this.PreviewWidthFactor = new GridLength(40.0, GridUnitType.Star);
          this.PreviewHeightFactor = new GridLength(40.0, GridUnitType.Star);
        }
        this.m_changePreviewSeparatorItem.IsVisible = true;
        this.m_changePreviewItem.IsVisible = true;
      }
      else
      {
        this.ShowPreview = false;
        this.m_changePreviewSeparatorItem.IsVisible = false;
        this.m_changePreviewItem.IsVisible = false;
      }
    }

    /// <summary>
    /// Loads the view definition and builds the TableViewModel; with a prefilter state it first
    /// fetches filtered view actions. When ShowFilter is true the filter becomes a visible initial
    /// client filter. Otherwise it is passed into the model, and the status bar warning shows
    /// permanently if the filter parses to a criteria. Any failure is logged and marks the window
    /// detached, so the attach task tears down.
    /// </summary>
    private void LoadModel()
    {
      try
      {
        this.m_view = this.m_addon.ERPConnection.GetViews(this.ViewId).First<ERPView>();
        ERPViewActions erpViewActions = null;
        Dictionary<string, string>? prefilterState = this.m_prefilterState;
        bool hasPrefilter = prefilterState != null && prefilterState.Any<KeyValuePair<string, string>>();
        if (hasPrefilter)
          erpViewActions = this.m_addon.ERPConnection.GetFilteredViewActions(this.m_view.Actions.ViewRef, this.m_prefilterState)?.Item1;
        bool showFilter = this.m_showFilter.GetValueOrDefault();
        this.m_model = new TableViewModel(this.m_addon, this.Control.Dispatcher, this.m_view, this.m_view.Name, showFilter ? string.Empty : this.m_filter, this.m_saveView, erpViewActions);
        ((ISupportParentViewModel) this.m_model).ParentViewModel = this;
        this.m_model.GridSelectionChanged += new EventHandler(this.GridSelectionChanged);
        if (this.m_showPrefilter.HasValue)
          this.m_model.ShowPrefilter = this.m_showPrefilter.Value;
        if (this.m_filter != null & showFilter)
        {
          CriteriaOperator criteriaOperator = CriteriaOperator.Parse(this.m_filter);
          this.m_model.UseInitialClientFilter = true;
          this.m_model.FilterCriteria = criteriaOperator;
        }
        this.m_filterWarning.Model = this.m_model;
        this.m_filterWarning.ShowAlways = !showFilter && (object) CriteriaOperator.Parse(this.m_filter) != null;
        this.Control?.Dispatcher.BeginInvoke((Action) (async () =>
        {
          try
          {
            await this.PreparePreview();
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
          }
        }));
        this.UpdatePreviewState();
        this.GridSelectionChanged(this, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        this.m_detached = true;
      }
      // Raised after both success and failure, so bindings re-read after every load attempt.
      this.RaisePropertyChanged(w.bcm(-643500842));
    }

    public void Goto(string[] contentPath) => this.GotoInternal(contentPath, 0);

    /// <summary>
    /// Navigates after the current load finishes and the model's data source reports loaded. A
    /// false result skips the navigation, and without a load task the call does nothing.
    /// </summary>
    private void GotoInternal(string[] contentPath, int count)
    {
      this.m_attachTask?.ContinueWith((Action<Task>) (a => this.m_model.DataSourceLoadedTask.Task.ContinueWith(t =>
      {
        if (!t.Result)
          return;
        this.m_model.Goto(contentPath);
      })));
    }

    /// <summary>
    /// Finds the first item with a higher OrderIndex. A position above zero inserts the new item
    /// before it; otherwise the item is appended.
    /// </summary>
    private void AddToolbarItem(ToolbarItemModel model)
    {
      ToolbarItemModel mod = model;
      int index = this.ToolbarItems.ToList().FindIndex(a => a.OrderIndex > mod.OrderIndex);
      if (index > 0)
        this.ToolbarItems.Insert(index, mod);
      else
        this.ToolbarItems.Add(mod);
    }

    /// <summary>
    /// Maps the pane state to 0 hidden, 1 horizontal and 2 vertical. The setter ignores other
    /// values.
    /// </summary>
    private int PreviewMode
    {
      get
      {
        return !this.ShowPreview ? 0 : (this.PreviewOrientation != Orientation.Horizontal ? 2 : 1);
      }
      set
      {
        switch (value)
        {
          case 0:
            this.ShowPreview = false;
            break;
          case 1:
            this.ShowPreview = true;
            this.PreviewOrientation = Orientation.Horizontal;
            break;
          case 2:
            this.ShowPreview = true;
            this.PreviewOrientation = Orientation.Vertical;
            break;
        }
      }
    }

    public bool ShowPreview
    {
      get => this.GetValue<bool>(w.bcm(-643439345));
      set => this.SetValue<bool>(value, w.bcm(-643439345));
    }

    public Orientation PreviewOrientation
    {
      get => this.GetValue<Orientation>(w.bcm(-643474171));
      set => this.SetValue<Orientation>(value, w.bcm(-643474171));
    }

    public GridLength ContentWidthFactor
    {
      get => this.GetValue<GridLength>(w.bcm(-643474692));
      set => this.SetValue<GridLength>(value, w.bcm(-643474692));
    }

    public GridLength ContentHeightFactor
    {
      get => this.GetValue<GridLength>(w.bcm(-643474729));
      set => this.SetValue<GridLength>(value, w.bcm(-643474729));
    }

    public GridLength PreviewWidthFactor
    {
      get => this.GetValue<GridLength>(w.bcm(-643474743));
      set => this.SetValue<GridLength>(value, w.bcm(-643474743));
    }

    public GridLength PreviewHeightFactor
    {
      get => this.GetValue<GridLength>(w.bcm(-643474784));
      set => this.SetValue<GridLength>(value, w.bcm(-643474784));
    }

    /// <summary>
    /// The four actual sizes are read by SaveState to compute the saved split.
    /// </summary>
    public double ActualContentWidth
    {
      get => this.GetValue<double>(w.bcm(-643474790));
      set => this.SetValue<double>(value, w.bcm(-643474790));
    }

    public double ActualContentHeight
    {
      get => this.GetValue<double>(w.bcm(-643474819));
      set => this.SetValue<double>(value, w.bcm(-643474819));
    }

    public double ActualPreviewWidth
    {
      get => this.GetValue<double>(w.bcm(-643474857));
      set => this.SetValue<double>(value, w.bcm(-643474857));
    }

    public double ActualPreviewHeight
    {
      get => this.GetValue<double>(w.bcm(-643474866));
      set => this.SetValue<double>(value, w.bcm(-643474866));
    }

    public IPreviewController? PreviewController
    {
      get => this.GetValue<IPreviewController>(w.bcm(-643563007));
      private set => this.SetValue<IPreviewController>(value, w.bcm(-643563007));
    }

    /// <summary>
    /// Creates the controller on first use and clears all previews. On the controller's dispatcher
    /// it then builds one wrapper per document preview column, keeping only wrappers that have
    /// previews, keyed by FieldName. Finally it refreshes them for the current selection.
    /// </summary>
    public async Task PreparePreview()
    {
      if (this.CanPreview)
      {
        if (this.PreviewController == null)
        {
          this.PreviewController = Helper.MelveVo.GetPreviewController(this.m_parentWindow);
          this.PreviewController.InfoText = tr._(w.bcm(-643562942));
        }
        this.m_previewItems.Clear();
        await this.PreviewController.ClearPreviews();
        if (this.m_model != null)
          this.PreviewController.Control.Dispatcher.Invoke(() =>
          {
            foreach (IColumnInfo column in this.m_model.DocumentPreviewColumns)
            {
              ColumnPreviewWrapper previewWrapper = new ColumnPreviewWrapper(this, column);
              previewWrapper.PreparePreview();
              if (previewWrapper.HasPreview)
              {
                foreach (IPreviewItemCollection previewItemCollection in previewWrapper.Previews)
                  this.PreviewController.PreviewItems.Add(previewItemCollection);
                // AddOrUpdate keeps the last wrapper when two columns share a FieldName.
                this.m_previewItems.AddOrUpdate(column.FieldName, previewWrapper, (a, b) => previewWrapper);
              }
            }
          });
        this.GridSelectionChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Returns null for a null column; otherwise returns a new extension bound to the current view
    /// reference, column name and model.
    /// </summary>
    internal TableViewFSExtension? GetFSExtension(IColumnInfo column)
    {
      return column == null ? (TableViewFSExtension) null : new TableViewFSExtension(this.m_addon, this.m_view.Actions.ViewRef, column.ColumnName, this.m_model);
    }

    private Dictionary<string, string> GetMetadata(IColumnInfo col)
    {
      return new Dictionary<string, string>();
    }

    /// <summary>
    /// Async event handler. The semaphore serialises updates, and the finally block releases it
    /// even when the update throws.
    /// </summary>
    private async void GridSelectionChanged(object? sender, EventArgs e)
    {
      await this.m_previewLock.WaitAsync();
      try
      {
        await this.GridSelectionChangedInt();
      }
      finally
      {
        this.m_previewLock.Release();
      }
    }

    /// <summary>
    /// Exactly one selected entity updates its previews; zero or several selected entities hide
    /// every preview. Command states are requeried afterwards, also when previews are off.
    /// </summary>
    private async Task GridSelectionChangedInt()
    {
      if (this.m_model != null && this.CanPreview)
      {
        if (this.m_model.SelectedEntities.Count != 1)
        {
          foreach (ColumnPreviewWrapper value in this.m_previewItems.Values.ToArray<ColumnPreviewWrapper>())
            value.SetVisibility(false);
        }
        else
        {
          ERPViewEntity selectedEntity = this.m_model.SelectedEntities.First<ERPViewEntity>();
          await this.UpdatePreviewsInternal(selectedEntity);
        }
      }
      CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Updates previews in column order, awaiting each one. Columns without a registered wrapper
    /// are skipped.
    /// </summary>
    private async Task UpdatePreviewsInternal(ERPViewEntity entity)
    {
      foreach (IColumnInfo column in this.m_model.DocumentPreviewColumns)
      {
        ColumnPreviewWrapper columnPreviewWrapper;
        if (this.m_previewItems.TryGetValue(column.FieldName, out columnPreviewWrapper))
          await columnPreviewWrapper.UpdatePreview(entity);
      }
    }

    /// <summary>
    /// Stores PreviewMode plus one and, for a visible pane, the preview's share of the actual size
    /// along its orientation. For example, a preview 300 px wide beside content 700 px wide in
    /// horizontal mode saves a width factor of 30. The other factor keeps its stored value.
    /// </summary>
    public void SaveState()
    {
      if (!this.CanPreview)
        return;
      MenuViewConfig menuViewConfig = ConfigHelper.GetViewConfig(this.m_addon.Connection.URI.ToString(), this.ViewId.ToString()) ?? new MenuViewConfig();
      menuViewConfig.PreviewMode = this.PreviewMode + 1;
      if (this.PreviewMode == 1)
        menuViewConfig.PreviewWidthFactor = this.ActualPreviewWidth * 100.0 / (this.ActualPreviewWidth + this.ActualContentWidth);
      else if (this.PreviewMode == 2)
        menuViewConfig.PreviewHeightFactor = this.ActualPreviewHeight * 100.0 / (this.ActualPreviewHeight + this.ActualContentHeight);
      ConfigHelper.SaveViewConfig(this.m_addon.Connection.URI.ToString(), this.ViewId.ToString(), menuViewConfig);
    }

    public IStatusBarItem StatusbarContent
    {
      get => this.GetValue<IStatusBarItem>(w.bcm(-643474912));
      set => this.SetValue<IStatusBarItem>(value, w.bcm(-643474912));
    }

    /// <summary>
    /// The filter warning item is kept in m_filterWarning so that LoadModel can attach it to each
    /// new model.
    /// </summary>
    private void InitStatusbar()
    {
      StatusBarItemCollection statusBarItems = new StatusBarItemCollection();
      this.StatusbarContent = statusBarItems;
      FilterWarningStatusBarItem warningStatusBarItem = new FilterWarningStatusBarItem();
      this.m_filterWarning = warningStatusBarItem;
      statusBarItems.Add(warningStatusBarItem);
      statusBarItems.Add(new ConnectionInfoStatusBarItem(this.m_addon.Connection));
    }
  }
}
