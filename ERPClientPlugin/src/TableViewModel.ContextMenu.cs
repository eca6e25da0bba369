/*
 * Decides whether entities may be destroyed, defers or runs data reloads around grid load and
 * unload, collects the columns shown in the document preview, and builds the table's context
 * menus. A reload requested while the grid is detached only sets m_reloadPending; OnGridLoaded
 * runs the deferred reload once the grid comes back after an earlier unload.
 * UpdateContextMenuItems groups the view actions by name through AddContextMenuItem and then
 * flattens those groups twice, into m_contextMenuItems and into m_newContextMenuItems (only
 * actions without NeedsEntry). Both lists and the preview columns are built on first read and
 * cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.DataSources;
using DevExpress.Xpf.Ribbon;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Policy;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
  internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, DataExport.IExportModel, Models.IPrefilterModelParent
  {
    /// <summary>
    /// A destroy action with UseWholeView ignores the passed entities and only asks whether the
    /// view has any. Otherwise there must be at least one entity and none may be null. When
    /// ConditionField is set, every entity must hold a boxed bool true there: a string "true", null
    /// or false makes the result false.
    /// </summary>
    public bool CanDestroy(params ERPViewEntity[] entities)
    {
      ERPViewActions viewActions = ViewActions;
      var destroyAction = viewActions != null ? ViewActionHelper.GetDestroyAction(viewActions) : null;
      if (destroyAction?.UseWholeView == true)
        return HasEntitites(true);
      if (destroyAction == null || (entities == null || entities.Length == 0) || entities.Any(e => e == null))
        return false;
      if (destroyAction.UseWholeView)
        return HasEntitites(true);

      if (!string.IsNullOrEmpty(destroyAction.ConditionField))
      {
        foreach (ERPViewEntity entity in entities)
        {
          object value = entity.GetValue(destroyAction.ConditionField);
          if (value == null
            || !(value is bool)
            || !(bool)value
          )
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Hands the edit layer a container that pairs the view's default create action with the action
    /// being run.
    /// </summary>
    public EntityEdit.Models.IEntityContainer GetEntityContainer(ERPViewAction action) => new Models.TableViewActionEntityContainer(this, ViewActionHelper.GetDefaultCreateAction(ViewActions, Addon), action);

    #region private

    public bool InEdit
    {
      get { return m_InEdit; }
      // Each assignment of false raises EditorClosed, even if the value was already false.
      private set
      {
        m_InEdit = value;
        if (!m_InEdit)
          EditorClosed?.Invoke(this, EventArgs.Empty);
      }
    }

    public bool IsGridLoaded { get; private set; } = false;

    /// <summary>
    /// m_priorAttachment is only set by OnGridUnloaded, so the first load skips this block and only
    /// later reattachments reload. A home view reloads only if a reload was deferred and rereads
    /// AutoexpandGroups from the "ViewOptions" token; any other view always reloads. The pending
    /// flag is cleared in both cases.
    /// </summary>
    public override void OnGridLoaded()
    {
      IsGridLoaded = true;
      if (m_priorAttachment)
      {
        if (IsHomeView)
        {
          if (m_reloadPending)
            ReloadDataSource();

          ExtViewOptions viewOptions = m_view.Info.Configuration.ExtendedConfiguration.ToJObject()?.SelectToken("ViewOptions")?.ToObject<ExtViewOptions>();
          AutoExpandAllGroups = viewOptions?.AutoexpandGroups ?? false;
        }
        else
        {
          Reload(null, false);
        }
        m_editDialog?.UpdateDataContext();
        m_reloadPending = false;
      }
      base.OnGridLoaded();
    }

    public override void OnGridUnloaded()
    {
      IsGridLoaded = false;
      // Marks that the grid has been detached, so the next OnGridLoaded catches up on reloads.
      m_priorAttachment = true;
      base.OnGridUnloaded();
    }

    public void ReloadDataSource() => ReloadDataSource(null);

    /// <summary>
    /// When toSelect is given, those ids are reselected with group handling on; otherwise the ids
    /// of the current selection are kept. Errors are logged and shown to the user instead of being
    /// thrown.
    /// </summary>
    public void ReloadDataSource(object[] toSelect)
    {
      try
      {
        // A detached grid cannot be refreshed, so the request is kept for OnGridLoaded.
        if (!IsGridLoaded)
        {
          m_reloadPending = true;
          return;
        }
        // m_lastReload takes the later of the last notification time and the server time, a null
        // counting as DateTime.MinValue. Example: notification 10:05, server 10:00 gives 10:05;
        // with both null, MinValue is not greater than MinValue and the local DateTime.Now is
        // used.
        if ((m_lastNotificationTimestamp ?? DateTime.MinValue) > (Addon.ERPConnection.ServerTimestamp ?? DateTime.MinValue))
          m_lastReload = m_lastNotificationTimestamp.Value;
        else
          m_lastReload = Addon.ERPConnection.ServerTimestamp ?? DateTime.Now;
        if (m_dataSource != null)
        {
          bool useGroups = toSelect != null;
          object[] ids = toSelect ?? SelectedEntities.Select(e => e.__Id).Cast<object>().ToArray();
          // Automatic group expansion is turned off before every reload here; OnGridLoaded sets it
          // from the view options for home views.
          AutoExpandAllGroups = false;
          ReloadDataSource(m_dataSource, useGroups, ids);
        }
        // The scheduler has no data source of its own here and is told to reload through the
        // ReloadScheduler event.
        if (SchedulerInformation != null)
        {
          ReloadScheduler?.Invoke(this, EventArgs.Empty);
        }
        if (IsDashboardView)
          Helper.MelveVo.WakeNotifictionManager();
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        HelperService.ShowMessage(ex.Unwrap().Message, tr._("Fehler"), MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Returns null when the extended configuration has no "SchedulerInformation" token or when
    /// that token is not a JSON object.
    /// </summary>
    private SchedulerInformation GetSchedulerInformation()
    {
      JToken token = m_view.Info.Configuration.ExtendedConfiguration.ToJObject()?.SelectToken("SchedulerInformation");

      if (token is JObject jobj)
      {
        var settings = jobj.ToObject<SchedulerInformation>();
        if(settings != null)
        {
          return settings;
        }
      }

      return null;
    }

    /// <summary>
    /// Computed once and cached; later column changes are not picked up by this getter. FILE, IMAGE
    /// and SCAN columns come first, in visible order. Each "PreviewColumns" entry whose FieldName
    /// names an existing grid column then adds a proxy of that column typed LARGE_TEXT and titled
    /// by its "Type", or by the column's display name when "Type" is empty.
    /// </summary>
    public IEnumerable<IColumnInfo> DocumentPreviewColumns
    {
      get
      {
        if (m_documentPreviewColumns == null)
        {
          List<IColumnInfo> displayedFiles = new List<IColumnInfo>();
          foreach (IColumnInfo col in GridColumns.OrderBy(c => c.ColumnState.VisibleIndex))
          {
            if (col.DataType == ERPDataType.FILE || col.DataType == ERPDataType.IMAGE || col.DataType == ERPDataType.SCAN)
            {
              displayedFiles.Add(col);
            }
          }

          JToken tok = m_view.Info.Configuration.ExtendedConfiguration.ToJObject()?.SelectToken("PreviewColumns");
          if (tok != null)
          {
            foreach (JToken s in tok)
            {
              string fieldName = s.SelectToken("FieldName")?.ToString();
              string file_type = s.SelectToken("Type")?.ToString();
              // Entries naming fields that are not grid columns are skipped without an error.
              if (!string.IsNullOrWhiteSpace(fieldName) && GridColumns.Any(g => g.FieldName == fieldName))
              {
                IColumnInfo column = GridColumns.First(g => g.FieldName == fieldName);
                if (string.IsNullOrEmpty(file_type))
                  file_type = column.DisplayName;
                var proxy = new ProxyColumnInfo(column);
                proxy.DisplayName = file_type;
                proxy.DataType = ERPDataType.LARGE_TEXT;
                displayedFiles.Add(proxy);
              }
            }
          }

          m_documentPreviewColumns = displayedFiles;
        }

        return m_documentPreviewColumns;
      }
    }

    public bool IsReadOnly => false;

    private bool IsDashboardView { get; set; }
    /// <summary>
    /// Built together with NewContextMenuItems on first read; whichever list is read first builds
    /// both.
    /// </summary>
    public override IEnumerable<ContextMenuAction> ContextMenuItems
    {
      get
      {
        if (m_contextMenuItems == null)
        {
          UpdateContextMenuItems();
        }
        return m_contextMenuItems;
      }
    }

    public override IEnumerable<ContextMenuAction> NewContextMenuItems
    {
      get
      {
        if (m_newContextMenuItems == null)
        {
          UpdateContextMenuItems();
        }
        return m_newContextMenuItems;
      }
    }

    /// <summary>
    /// Each view action passes through three switches in turn, and each switch handles its own
    /// action types. The dialog types end with continue, so they never reach the later switches.
    /// Dashboards get an edit-dashboard entry first and a "NavigationLinks" entry last, and most
    /// entity actions are left out there.
    /// </summary>
    private void UpdateContextMenuItems()
    {
      List<Tuple<string, List<ContextMenuAction>>> actions = new List<Tuple<string, List<ContextMenuAction>>>();

      if (IsDashboardView)
      {
        AddContextMenuItem(actions, ViewActionHelper.GetEditDashboardAction(), new DialogContextMenuAction(ViewActionHelper.GetEditDashboardAction(), this));
      }

      foreach (ERPViewAction viewAction in UnfilteredViewActions.ViewActions)
      {
        if (!viewAction.ShowInContextMenu)
          continue;

        ContextMenuAction model;
        switch (viewAction.ActionType)
        {
          case ERPActionType.INSERT:
          case ERPActionType.UPDATE:
          case ERPActionType.DESTROY:
          case ERPActionType.FILTER:
          case ERPActionType.DOMAIN_ENTITY:
          case ERPActionType.COPY:
          case ERPActionType.PRINT:
          case ERPActionType.REPORT:
          case ERPActionType.PROCEDURE:
          case ERPActionType.WIZARD:
            if (!IsDashboardView)
              AddContextMenuItem(actions, viewAction, new DialogContextMenuAction(viewAction, this));
            continue;

          case ERPActionType.EXPORT_MODULE:
            // Export modules are offered only when the action has an export config whose type is
            // both defined on the client and supported by the ERP connection.
            if (viewAction.ExportConfig != null
              && DataExport.ExportTypeDefinition.GetExportTypeDefinition(viewAction.ExportConfig.ExportTypeId) != null
              && this.Addon.ERPConnection.IsExportModuleSupported(viewAction.ExportConfig.ExportTypeId)
            )
              AddContextMenuItem(actions, viewAction, new ExportContextMenuAction(viewAction, this, null));
            break;

          default:
            break;
        }

        switch (viewAction.ActionType)
        {
          case ERPActionType.SEPARATOR:
            AddContextMenuItem(actions, viewAction, new SeparatorContextMenuAction());
            break;

          case ERPActionType.GROUP:
            AddContextMenuItem(actions, viewAction, new GroupContextMenuAction(viewAction, this));
            break;

          case ERPActionType.FILE_SCAN:
            if (!IsDashboardView)
              AddContextMenuItem(actions, viewAction, new ScanContextMenuAction(viewAction, this));
            break;

          case ERPActionType.FILE_SCAN_PREP:
            if (!IsDashboardView)
              AddContextMenuItem(actions, viewAction, new PrepareScanContextMenuAction(viewAction, this));
            break;

          case ERPActionType.MAIL:
            // Only the view's mail import action is expanded per IMAP configuration. A
            // configuration is used only when default create and edit entity references exist and
            // its Views list contains this view's lowercased path; each such configuration gets a
            // main-window toolbar entry and a context menu entry.
            if (viewAction == ViewActionHelper.GetMailImportAction(UnfilteredViewActions))
            {
              foreach (ImapImportConfiguration config in ImapHelper.ImportConfiguration)
              {
                var defaultNewTemplate = ViewActionHelper.GetDefaultCreateEntityRef(UnfilteredViewActions, Addon);
                if (!defaultNewTemplate.HasValue)
                  continue;

                var defaultTemplate = ViewActionHelper.GetDefaultEditEntityRef(UnfilteredViewActions, Addon);
                if (!defaultTemplate.HasValue || !config.Views.Contains(m_path.ToLower()))
                  continue;

                m_toolbarActionsMainWindow.Add(
                    new DelegateToolbarAction(config.Name, () => DoImapImport(config), null, null) { Type = ToolbarEntryType.ContextMenu, IsDefault = true });
                AddContextMenuItem(
                    actions,
                    viewAction,
                    new SimpleContextMenuAction(viewAction, false, new DelegateCommand(() => DoImapImport(config))));
              }
            }
            else if (viewAction.ActionParameter == "MailImport" || viewAction.ActionParameter == null)
            {
              AddContextMenuItem(actions, viewAction, new SimpleContextMenuAction(viewAction, false, new DelegateCommand(ImportMails)));
            }
            else
            {
              // Any other parameter is treated as a key and offered only when the view's
              // ImportConfig holds an entry of that Type.
              bool discoverable = (View.ImportConfig?.Any(ic => ic.Type == viewAction.ActionParameter) ?? false);
              if (discoverable)
              {
                AddContextMenuItem(actions, viewAction, new SimpleContextMenuAction(viewAction, false, new DelegateCommand(() => ImportMails(viewAction.ActionParameter))));
              }
            }
            break;

          case ERPActionType.EXPORT:
            // Export entries are recognised by action name and are only added when the matching
            // export format is supported for the table.
            if (viewAction.ActionName == ViewActionHelper.CSV_EXPORT_ACTION.ActionName)
            {
              if (IsCSVExportSupported)
                AddContextMenuItem(actions, viewAction, new SimpleContextMenuAction(viewAction, false, new DelegateCommand(() => ExportViewData(Models.ViewExportType.CSV, true, false))));
            }
            else if (viewAction.ActionName == ViewActionHelper.EXCEL_EXPORT_ACTION.ActionName)
            {
              if (IsExcelExportSupported)
                AddContextMenuItem(actions, viewAction, new SimpleContextMenuAction(viewAction, false, new DelegateCommand(() => ExportViewData(Models.ViewExportType.XLSX, true, false))));
            }
            else if (viewAction.ActionName == ViewActionHelper.OPEN_IN_EXCEL_ACTION.ActionName)
            {
              if (IsExcelExportSupported)
                AddContextMenuItem(actions, viewAction, new SimpleContextMenuAction(viewAction, false, new DelegateCommand(() => ExportViewData(Models.ViewExportType.XLSX, false, true))));
            }
            break;
        }
        switch (viewAction.ActionType)
        {
          case ERPActionType.REMOTE_SCAN_UI:
            // Unlike REMOTE_SCAN_ERP, this case uses continue on dashboards, which skips the rest
            // of the loop body for that action.
            if (IsDashboardView)
              continue;

            AddContextMenuItem(actions, viewAction, new DirectScanContextMenuAction(viewAction, this));
            break;

          case ERPActionType.REMOTE_SCAN_ERP:
            if (!IsDashboardView)
              AddContextMenuItem(actions, viewAction, new DirectScanContextMenuAction(viewAction, this));
            break;
        }

      }

      if (IsDashboardView)
      {
        actions.Add(new Tuple<string, List<ContextMenuAction>>("NavigationLinks", new List<ContextMenuAction> { new GotoLinkContextMenuAction(tr._("Liste anzeigen"), this) }));
      }

      // Flattening rules: a single item is added unless it is a bare group header. A group headed
      // by a GroupContextMenuAction with one child shows just that child; with more, the children
      // become the header's SubItems. Any other multi-item group is framed by separators. Example:
      // header plus three print actions gives one submenu, and header plus one action gives that
      // action alone.
      ObservableBindingList<ContextMenuAction> list = new ObservableBindingList<ContextMenuAction>();
      foreach (Tuple<string, List<ContextMenuAction>> group in actions)
      {
        if (group.Item2.Count == 1)
        {
          // The header stands first because AddContextMenuItem inserts ungrouped actions, such as
          // the GROUP action keyed by its own name, at index 0, while members with that GroupName
          // are appended.
          if (!(group.Item2[0] is GroupContextMenuAction))
            list.Add(group.Item2[0]);
        }
        else if (group.Item2[0] is GroupContextMenuAction)
        {
          if (group.Item2.Count == 2)
            list.Add(group.Item2[1]);
          else
          {
            foreach (ContextMenuAction i in group.Item2.Skip(1))
            {
              group.Item2[0].SubItems.Add(i);
            }
            list.Add(group.Item2[0]);
          }
        }
        else
        {
          list.Add(new SeparatorContextMenuAction());
          foreach (ContextMenuAction groupItem in group.Item2)
          {
            list.Add(groupItem);
          }
          list.Add(new SeparatorContextMenuAction());
        }
      }
      m_contextMenuItems = list;

      list = new ObservableBindingList<ContextMenuAction>();
      // The second list keeps only items that need no entry (as the grid model's NewContextMenuItems), so the same grouping rules
      // are applied to the filtered set and a group can collapse differently than in
      // ContextMenuItems.
      foreach (Tuple<string, List<ContextMenuAction>> group in actions)
      {
        List<ContextMenuAction> visible = group.Item2.Where(g => !g.NeedsEntry).ToList();
        if (visible.Count == 0)
          continue;
        if (visible.Count == 1)
        {
          if (!(visible[0] is GroupContextMenuAction))
            list.Add(visible[0]);
        }
        else if (visible[0] is GroupContextMenuAction)
        {
          if (visible.Count == 2)
            list.Add(visible[1]);
          else
          {
            // A clone is used because the original header already received SubItems in the first
            // pass; adding to it again would mix both lists' children.
            GroupContextMenuAction groupHeader = (visible[0] as GroupContextMenuAction).Clone();
            foreach (ContextMenuAction i in visible.Skip(1))
            {
              groupHeader.SubItems.Add(i);
            }
            list.Add(groupHeader);
          }
        }
        else
        {
          list.Add(new SeparatorContextMenuAction());
          foreach (ContextMenuAction groupItem in visible)
          {
            list.Add(groupItem);
          }
          list.Add(new SeparatorContextMenuAction());
        }
      }
      m_newContextMenuItems = list;
    }

    /// <summary>
    /// The group key is the action's GroupName or, when that is empty, its ActionName. Grouped
    /// actions are appended in order, ungrouped ones are inserted at the front, so a group header
    /// lands ahead of its members whatever order the view actions come in. Two ungrouped actions
    /// with the same name share one list, the later one first.
    /// </summary>
    private void AddContextMenuItem(List<Tuple<string, List<ContextMenuAction>>> actions, ERPViewAction action, ContextMenuAction model)
    {
      Tuple<string, List<ContextMenuAction>> groupings;
      if (!string.IsNullOrEmpty(action.GroupName))
      {
        if (actions.Any(a => a.Item1 == action.GroupName))
          groupings = actions.First(a => a.Item1 == action.GroupName);
        else
        {
          groupings = new Tuple<string, List<ContextMenuAction>>(action.GroupName, new List<ContextMenuAction>());
          actions.Add(groupings);
        }
        groupings.Item2.Add(model);
      }
      else
      {
        if (actions.Any(a => a.Item1 == action.ActionName))
          groupings = actions.First(a => a.Item1 == action.ActionName);
        else
        {
          groupings = new Tuple<string, List<ContextMenuAction>>(action.ActionName, new List<ContextMenuAction>());
          actions.Add(groupings);
        }
        groupings.Item2.Insert(0, model);
      }
    }

    /// <summary>
    /// Rows that are not ERPViewEntity are ignored. Opening the default entity action for the row
    /// is queued on the dispatcher instead of run inside the click handler.
    /// </summary>
    public override void DoDoubleClick(object rowItem)
    {
      if (!(rowItem is ERPViewEntity))
        return;
      Dispatcher.InvokeAsync(() =>
      {
        DoEditDialogAsync(ViewActionHelper.GetDefaultEntityAction(ViewActions, Addon, rowItem as ERPViewEntity, IsDashboardView), new[] { rowItem as ERPViewEntity });
      });
    }

    public void DoDelete()
    {
      // Works on a snapshot of the selection taken at call time.
      this.DoDelete(SelectedEntities.ToArray());
    }

    public bool CanDelete()
    {
      return this.CanDelete(SelectedEntities.ToArray());
    }

    /// <summary>
    /// Indicates whether the table can be exported as CSV..
    /// </summary>
    public bool IsCSVExportSupported
    {
      // Read when the context menu is built; since that menu is cached, a later change shows only
      // after the menus are rebuilt.
      get;
      private set;
    }

    /// <summary>
    /// Indicates whether the table can be exported as XLSX..
    /// </summary>
    public bool IsExcelExportSupported
    {
      get;
      private set;
    }

    public DelegateCommand DeleteCommand { get; private set; }

    #endregion

    /// <summary>
    /// The mail import of the IMAP configuration that lists this view (or the given key) among its views, as
    /// ExecuteAction runs it.
    /// </summary>
    private void ImportMails(string key)
    {
      // A null key falls back to this view's path; the key is lowercased because the
      // configurations' Views are compared in lowercase. When no configuration matches, nothing is
      // imported.
      var config = ImapHelper.ImportConfiguration.FirstOrDefault(c => c.Views.Contains((key ?? m_path).ToLower()));
      if (config != null)
        DoImapImport(config);
    }

    private void ImportMails() => ImportMails(null);

    #region Public methods

    /// <summary>
    ///  Sets the current view of the DataSource of the TablePage.xaml.
    /// </summary>
    /// <param name="viewId">Id of the new view</param>
    private void SetView(int? viewId)
    {
      // Passes false to Reload, the same argument OnGridLoaded uses for views that are not home
      // views.
      Reload(viewId, false);
    }

    #endregion

    #region Public properties

    public override ERPView View
    {
      get { return GetValue<ERPView>("View"); }
      protected set
      {
        // Storing the value and calling ViewChanged happen under LockObject, so other code that
        // takes the same lock does not run between them; setting null stores it without calling
        // ViewChanged.
        lock (LockObject)
        {
          SetValue<ERPView>(value, "View");
          if (View != null)
          {
            ViewChanged();
          }
        }
      }
    }

    public bool EmbedEditDialog { get; set; } = false;

    #endregion
  }
}
