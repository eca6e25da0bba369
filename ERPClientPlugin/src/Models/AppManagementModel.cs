/*
 * View model for the application management window. It builds a MgmtCache from the connection
 * addon, loads the sorted application list and builds a tree under MgmtRoot. Toolbar commands for
 * save, revert, delete, export and debug are routed to whichever tree item is selected. Server
 * notifications arrive through a weak event handler and trigger either a full cache refresh or
 * narrower refreshes. Changing the selection rebuilds the toolbar and swaps the edit control, with
 * a wait decorator shown until an unloaded control finishes loading.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Debugging.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Debugging.Views;
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Control = System.Windows.Controls.Control;
using MelnoTec.Common.WPF;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class AppManagementModel : ViewModelBase, IDisposable
	{
		public ObservableCollection<ToolbarItemModel> ToolbarItems { get; } = new();
		private DebugWindow m_debugWnd;
		private DebugWindowModel m_debugWndModel;
		/// <summary>
		/// Notification types that cause a full cache refresh plus a reload of the application
		/// list, instead of one of the narrower refreshes below.
		/// </summary>
		private static HashSet<NotificationType> m_reloadTypes;

		/// <summary>
		/// Order matters here: ElementCache must exist before Reload and before MgmtRoot is built,
		/// because both read it through this model.
		/// </summary>
		public AppManagementModel(ConnectionAddon addon, AppManagement window)
		{
			ElementCache = new MgmtCache(addon);
			Reload();
			TreeRootItem = new MgmtRoot(this);
			SelectedTreeItem = TreeRootItem;
			ExportCommand = new DelegateCommand(() => DoExport(), () => CanExport());
			DebugCommand = new DelegateCommand(() => DoDebug(), () => CanDoDebug());
			SaveCommand = new DelegateCommand(() => DoSave(), () => CanSave());
			RevertCommand = new DelegateCommand(() => DoRevert(), () => CanRevert());
			DeleteCommand = new DelegateCommand(() => DoDelete(), () => CanDelete());
			TreeMainRoot = new MgmtItemContainer(new[] { TreeRootItem });

			// Setting SelectedTreeItem above already ran InitToolbar while every command was still
			// null, so the toolbar is rebuilt here once the commands exist.
			InitToolbar();
			// A weak handler keeps the connection from holding this model alive; Dispose removes
			// it again.
			WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(addon.ERPConnection, "Notifications", ERPConnectionNotifications);

			// Custom filter functions are registered with DevExpress process-wide, so Dispose
			// unregisters the same set.
			if (ElementCache.Addon.CustomFunctions != null)
				DevExpress.Data.Filtering.CriteriaOperator.RegisterCustomFunctions(ElementCache.Addon.CustomFunctions);
		}

		private void ERPConnectionNotifications(object sender, NotificationEventArgs e)
		{
			// Cache-affecting notifications are handled only when the cache has no update
			// timestamp yet, or when at least one notification is undated or newer than it.
			// Example: with ServerUpdateTimestamp at T, a batch stamped entirely at or before T is
			// skipped here.
			if (ElementCache.ServerUpdateTimestamp == null || e.Notifications.Any(n => n.Timestamp == null || n.Timestamp > ElementCache.ServerUpdateTimestamp))
			{
				// The branches exclude each other: a full reload wins over the foreground-task
				// refresh, and that refresh wins over the counter refresh.
				if (e.Notifications.Any(n => m_reloadTypes.Contains(n.Type)))
				{
					ElementCache.Refresh();
					// The cache is refreshed on the notifying thread, while Reload goes through
					// the helper's dispatcher; with no helper service, the list is not reloaded.
					HelperService?.ThreadDispatcher.BeginInvoke(() => Reload());
				}
				else if (e.Notifications.Any(a => a.Type == NotificationType.ForegroundTaskChanged))
				{
					// Collects _ACTID_ values that parse as int and drops missing or non-numeric
					// ones; values "12", "abc" and one absent key yield [12].
					var activityIds = e.Notifications.Where(a => a.Type == NotificationType.ForegroundTaskChanged).Select(a => a.Values.ContainsKey("_ACTID_") ? int.TryParse(a.Values["_ACTID_"], out var x) ? (int?)x : null : null).Where(a => a != null).Select(a => a.Value).ToArray();
					if (activityIds.Length > 0)
						ElementCache.RefreshScheduledActions(activityIds);
				}
				else if (e.Notifications.Any(a => a.Type == NotificationType.WorkflowTypeChanged))
				{
					var activityIds = e.Notifications.Where(a => a.Type == NotificationType.WorkflowTypeChanged).Select(a => a.Values.ContainsKey("_ACTID_") ? int.TryParse(a.Values["_ACTID_"], out var x) ? (int?)x : null : null).Where(a => a != null).Select(a => a.Value).ToArray();
					// Unlike the foreground branch, finding no activity ids here refreshes every
					// counter instead of none.
					if (activityIds is not null && activityIds.Any())
						foreach (var id in activityIds)
							ElementCache.RefreshCounters(id);
					else
						ElementCache.RefreshCounters();
				}
			}

			// User configuration changes are handled whether or not the timestamp check above
			// passed.
			if (e.Notifications.Any(a => a.Type == NotificationType.UserConfigurationChanged))
			{
				// Notifications without a _CFGTYPE_ value are ignored, and a group whose key is
				// not a UserConfigurationType name is skipped.
				foreach (var group in e.Notifications.Where(a => a.Type == NotificationType.UserConfigurationChanged && a.Values.ContainsKey("_CFGTYPE_")).GroupBy(a => a.Values["_CFGTYPE_"]))
				{
					if (Enum.TryParse<UserConfigurationType>(group.Key, out var confType))
					{
						// Distinct keeps each object id once per configuration type, even when
						// several notifications name it.
						var objectIds = group.Select(a => a.Values.ContainsKey("_OBJID_") ? int.TryParse(a.Values["_OBJID_"], out var x) ? (int?)x : null : null).Where(a => a != null).Select(a => a.Value).Distinct().ToArray();
						if (objectIds.Length > 0)
							ElementCache.RefreshUserConfiguration(confType, objectIds);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the toolbar in a fixed layout: New slot, Delete, separator, Export, separator,
		/// Save, Revert, separator, Debug.
		/// </summary>
		private void InitToolbar()
		{
			ToolbarItems.Clear();
			// The New slot uses the selected item's own AddItem, or else a disabled placeholder
			// with a no-op command so the layout does not shift.
			if (SelectedTreeItem?.AddItem is not null)
				ToolbarItems.Add(SelectedTreeItem.AddItem);
			else
				ToolbarItems.Add(new ToolbarItemModel() { IconName = "AddCircled", IsEnabled = false, Name = tr._("New..."), Command = new DelegateCommand(() => { }) });
			ToolbarItems.Add(new ToolbarItemModel() { Command = DeleteCommand, IconName = "Delete", Name = tr._("Delete") });
			ToolbarItems.Add(new ToolbarItemModel() { IsSeparator = true });
			ToolbarItems.Add(new ToolbarItemModel() { Command = ExportCommand, IconName = "Download", Name = tr._("Export") });
			ToolbarItems.Add(new ToolbarItemModel() { IsSeparator = true });
			ToolbarItems.Add(new ToolbarItemModel() { Command = SaveCommand, IconName = "Save", Name = tr._("Save in ERP") });
			ToolbarItems.Add(new ToolbarItemModel() { Command = RevertCommand, IconName = "UndoCircled", Name = tr._("Revert") });
			ToolbarItems.Add(new ToolbarItemModel() { IsSeparator = true });
			ToolbarItems.Add(new ToolbarItemModel() { Command = DebugCommand, IconName = "DebugStart", Name = tr._("Show debug window") });
		}

		public string Title => tr._("Application Management - Server {0}, User {1}", Connection.ConnectionName, Connection.UserName);
		public void Reload()
		{
			// Replacing the whole sequence through SetValue raises the change notification;
			// entries are ordered by DisplayName.
			Applications = ElementCache.GetMgmtApplications().OrderBy(a => a.DisplayName);
		}

		public void ReloadTree()
		{
			TreeRootItem?.Reload();
		}

		public void ReloadApps()
		{
			TreeRootItem?.ReloadApps();
		}

		public MgmtCache ElementCache { get; private set; }

		public MelveVoConnection Connection => ElementCache.DMSConnection;

		public ISMEHelperService HelperService => GetService<ISMEHelperService>();

		public DelegateCommand ExportCommand { get; set; }
		public DelegateCommand DebugCommand { get; set; }
		public DelegateCommand SaveCommand { get; set; }
		public DelegateCommand RevertCommand { get; set; }
		public DelegateCommand DeleteCommand { get; set; }

		public MgmtRoot TreeRootItem { get; set; }

		/// <summary>
		/// Returns a fresh one-element list on every get.
		/// </summary>
		public IEnumerable<TreeItemBase> TreeRootItems { get => new List<TreeItemBase>() { TreeRootItem }; }

		public TreeItemBase TreeMainRoot { get; set; }

		public TreeItemBase SelectedTreeItem
		{
			get => GetValue<TreeItemBase>();
			set
			{
				// The rest runs only when the selection actually changes.
				if (SetValue(value))
				{
					var ctrl = value?.EditControl;
					if (ctrl is not null)
					{
						// An unloaded control gets a wait decorator. The decorator and its status
						// are stored in the control's Tag so EditControlLoaded can hide exactly
						// that pair.
						if (!ctrl.IsLoaded)
						{
							if (HelperService?.GetLoadingDecorator() is not null)
							{
								// Subscribe event and start wait message
								ctrl.Loaded += EditControlLoaded;
								var status = new WaitWindowStatus() { WaitMessage = tr._("Loading data...") };
								ctrl.Tag = new Tuple<LoadingDecorator, WaitWindowStatus>(HelperService.GetLoadingDecorator(), status);
								WaitWindow.ShowDecorator(HelperService.GetLoadingDecorator(), status);
							}
						}
					}
					// The toolbar is rebuilt even when the new selection or its control is null.
					InitToolbar();
					EditControl = ctrl;
				}
			}
		}

		/// <summary>
		/// Unsubscribes itself so it fires once per selection, then queues hiding the decorator at
		/// Background priority, which runs after pending layout and render work.
		/// </summary>
		private void EditControlLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			var ctrl = sender as Control;
			ctrl.Loaded -= EditControlLoaded;

			// Show the content 
			if (ctrl.Tag is Tuple<LoadingDecorator, WaitWindowStatus> ltuple)
				HelperService.ThreadDispatcher.BeginInvoke(() => WaitWindow.HideDecorator(ltuple.Item1, ltuple.Item2), System.Windows.Threading.DispatcherPriority.Background);
		}

		public void ReloadEditControl()
		{
			// Re-reads the control without the toolbar rebuild or loading decorator that the
			// selection setter performs.
			EditControl = SelectedTreeItem?.EditControl;
		}

		public Control EditControl
		{
			get => GetValue<Control>();
			set
			{
				SetValue(value);
			}
		}

		public IEnumerable<MgmtApplication> Applications
		{
			get => GetValue<IEnumerable<MgmtApplication>>();
			set { SetValue(value); }
		}

		public bool RootLoading
		{
			get => GetValue<bool>();
			set
			{
				// When loading ends, meaning the value turns from true to false, the selection is
				// reset to the root.
				if (SetValue(value) && !value)
				{
					SelectedTreeItem = TreeRootItem;
				}
			}
		}

		public bool CanNewApp()
		{
			return true;
		}

		public bool CanExport()
		{
			// Only an application item can be exported; any other selection or null disables
			// Export.
			return SelectedTreeItem is MgmtApplicationItem ? (SelectedTreeItem as MgmtApplicationItem)?.CanExport() ?? false : false;
		}

		public void DoExport()
		{
			if (SelectedTreeItem is MgmtApplicationItem item)
			{
				item.DoExportApp();
			}
		}

		public void DoNewApp()
		{
			// Ask for saving current item
			if (AskForSave(SelectedTreeItem))
			{
				try
				{
					var wnd = new CreateApplication();
					if (HelperService.HostDialog(wnd) == true)
					{
						// The new application grants PSESSION_READ and PSESSION_ALL to the
						// credential object whose user login matches the connection's user, if one
						// exists.
						var newRoles = new HashSet<string>() { PredefinedRoles.PSESSION_READ, PredefinedRoles.PSESSION_ALL };
						var credObject = ElementCache.Addon.GetCredObjects().FirstOrDefault(o => o.Type == MelnoTec.DMS.ClientPlugin.API.Credentials.CredentialObjectType.User && o.Login == Connection.UserName);
						if (credObject is not null)
							wnd.Application.CredRules = new[] { new ERPCredRule() { Object = TypeMapping.MapTo<MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialObject, ERPCredObject>(credObject), Allowed = newRoles, Denied = new HashSet<string>(), InheritedAllowed = new HashSet<string>(), InheritedDenied = new HashSet<string>() } };
						MgmtApplication newApp = null;
						var status = new WaitWindowStatus() { WaitMessage = tr._("Saving new application...") };
						// The save runs on the thread pool while WaitWindow.Show tracks the task;
						// newApp is assigned inside the task.
						var task = Task.Run(async () => { newApp = await ElementCache.SaveApplication(wnd.Application, new WaitWindowProgressModel(status, HelperService)); });
						WaitWindow.Show(status, task, HelperService);
						// The tree is reloaded before the new application is looked up by Id, and
						// the selection becomes null if no item matches.
						TreeRootItem.Reload();
						SelectedTreeItem = TreeRootItem.ChildItems.OfType<MgmtApplicationItem>().FirstOrDefault(a => a.Application.Id == newApp.Id);
					}
				}
				catch (Exception ex)
				{
					HelperService.Show(tr._("Error saving new application ({0})", ex.Message), tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
					Logging.WriteException(ex);
				}
			}
		}

		/// <summary>
		/// Returns true once the deletion has been saved; returns false when the user answers No or
		/// the save throws.
		/// </summary>
		public bool DoDeleteView(MgmtViewGroup group)
		{
			var msg = group.HasView ? tr._("Do you want to delete the view '{0}'?", group.DisplayName) : tr._("Do you want to delete the group '{0}'?", group.DisplayName);
			if (HelperService.ShowMessage(msg, tr._("Delete?"), MessageButton.YesNo, MessageIcon.Warning, MessageResult.No) == MessageResult.Yes)
			{
				try
				{
					// Marking the group as Deleted before SaveMgmtViewGroup is what turns the save
					// into a deletion.
					group.State = MgmtChangeState.Deleted;
					var status = new WaitWindowStatus() { WaitMessage = tr._("Deleting {0}", group.HasView ? tr._("View") : tr._("Group")) };
					var task = Task.Run(async () => await ElementCache.SaveMgmtViewGroup(group, new WaitWindowProgressModel(status, HelperService)));
					WaitWindow.Show(status, task, HelperService);
					return true;
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
					HelperService.ShowMessage(tr._("Error deleting ({0})", ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
				}
			}
			return false;
		}

		public void DoDeleteApp(MgmtApplication app)
		{
			string message = tr._("Do you want to delete the application '{0}'?", app.DisplayName);
			// Applications carrying export information get an extra paragraph in the confirmation
			// text.
			if (app.ExportInformation is not null)
				message += tr._("\nAn exported application is not deletable. You have to delete the exported application manually from the file system to make sure you know what you are doing.");
			var dlg = new MessageBoxExt
			{
				Message = message,
				Title = tr._("Delete?"),
				ConfirmText = tr._("Delete"),
				CancelText = tr._("Cancel"),
				CheckBoxMessage = tr._("Delete also all unused views and activities")
			};
			if (HelperService.HostDialog(dlg) == true)
			{
				try
				{
					// As with views, the Deleted state makes SaveApplication perform a delete, and
					// the tree is reloaded afterwards.
					app.State = MgmtChangeState.Deleted;
					var status = new WaitWindowStatus() { WaitMessage = tr._("Deleting application...") };
					var task = Task.Run(async () => await ElementCache.SaveApplication(app, new WaitWindowProgressModel(status, HelperService)));
					WaitWindow.Show(status, task, HelperService);
					TreeRootItem.Reload();
				}
				catch (Exception ex)
				{
					HelperService.ShowMessage(tr._("Error deleting application ({0})", ex.Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
					Logging.WriteException(ex);
				}
			}
		}

		/// <summary>
		/// Returns true when the caller may go on. Yes saves, and a failed save returns false; No
		/// discards the changes only during shutdown and otherwise leaves them; Cancel returns
		/// false. A null or unchanged item returns true without asking.
		/// </summary>
		public bool AskForSave(TreeItemBase item, bool inShutdown = false)
		{
			bool result = true;
			if (item is not null && item.HasChanged)
			{
				var res = HelperService.ShowMessage(tr._("Do you want to save your changes?"), tr._("Delete?"), MessageButton.YesNoCancel, MessageIcon.Warning, MessageResult.Cancel);
				if (res == MessageResult.Yes)
				{
					try
					{
						item.DoSave();
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
						result = false;
						HelperService.ShowMessage(ex.Message, tr._("Error"), MessageButton.OK, MessageIcon.Error);
					}
				}
				else if (res == MessageResult.No)
				{
					if (inShutdown)
						item.PerformRollback();
				}
				else if (res == MessageResult.Cancel)
					result = false;
			}
			// During shutdown the item's edit control is disposed only when the caller goes on.
			if (inShutdown)
			{
				// Dispose all edit controls
				if (result && item is not null)
					item.DisposeEditControl();
			}
			return result;
		}

		public void DoImport()
		{
			try
			{
				if (AskForSave(SelectedTreeItem))
				{
					DoImportInternal();
					// Cached credential objects are reset after an import, since it may bring in
					// new rules.
					ElementCache.Addon.ResetCredObjects();
				}
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				HelperService.ShowMessage(ex.Message, tr._("Error"), MessageButton.OK, MessageIcon.Error);
			}
		}

		private void DoImportInternal()
		{
			var wnd = new ImportDialog();
			var model = new ImportDialogModel(ElementCache, this, false);
			wnd.DataContext = model;
			// The dialog result is ignored: the cache and tree are refreshed whether or not
			// anything was imported.
			HelperService.HostDialog(wnd);
			// Reload ElementCache
			ElementCache.Refresh();
			TreeRootItem.Reload();
			// Find application and select it
			var appId = model?.ApplicationId;
			if (appId is not null)
			{
				// The imported application is found by matching its ImportInformation.ExportID
				// against the id the dialog reports.
				var item = TreeRootItem.ChildItems.OfType<MgmtApplicationItem>().FirstOrDefault(a => a.Application?.ImportInformation?.ExportID == appId);
				if (item is not null)
				{
					// Reload item
					item.Reload();
					SelectedTreeItem = item;
				}
			}
		}

		private void DoDebug()
		{
			// Only one debug window exists at a time; a second request brings the existing window
			// to the front.
			if (m_debugWnd is not null)
			{
				// Activate existing window
				m_debugWnd.Dispatcher.Invoke(new Action(() => m_debugWnd.ParentWindow.Activate()));
			}
			else
			{
				// New window
				Helper.MelveVo.ShowAppWindow(null, pwin =>
				{
					// The window is built inside the factory passed to ShowAppWindow, and its
					// Closed handler clears both fields so the next request creates a new one.
					m_debugWnd = new DebugWindow(ElementCache.Addon);
					m_debugWnd.ParentWindow = pwin;
					m_debugWnd.Closed += DebugWindowClosed;
					m_debugWnd.DataContext = m_debugWndModel = new DebugWindowModel(ElementCache);
					return m_debugWnd;
				});
			}
		}

		/// <summary>
		/// Save, Revert and Delete, along with their Can checks, delegate to the selected item;
		/// with nothing selected the commands are disabled.
		/// </summary>
		private void DoSave()
		{
			SelectedTreeItem?.DoSave();
		}

		private bool CanSave()
		{
			return SelectedTreeItem?.CanSave() ?? false;
		}

		private void DoRevert()
		{
			SelectedTreeItem?.DoRevert();
		}

		private bool CanRevert()
		{
			return SelectedTreeItem?.CanRevert() ?? false;
		}

		private void DoDelete()
		{
			SelectedTreeItem?.DoDelete();
		}

		private bool CanDelete()
		{
			return SelectedTreeItem?.CanDelete() ?? false;
		}

		/// <summary>
		/// Null whenever no debug window is open.
		/// </summary>
		internal DebugWindowModel DebugModel { get => m_debugWndModel; }

		private void DebugWindowClosed(object sender, EventArgs e)
		{
			m_debugWnd.Closed -= DebugWindowClosed;
			m_debugWnd = null;
			m_debugWndModel.Dispose();
			m_debugWndModel = null;
		}

		private bool CanDoDebug()
		{
			return true;
		}

		public void Dispose()
		{
			if (m_debugWnd is not null)
			{
				// Detaching Closed first keeps DebugWindowClosed from running during the close
				// below and disposing the model a second time.
				m_debugWnd.Closed -= DebugWindowClosed;
				// The window is closed on its own dispatcher, and its DataContext is cleared
				// before closing.
				m_debugWnd.Dispatcher.Invoke(new Action(() => { m_debugWnd.DataContext = null; m_debugWnd.Close(); }));
				m_debugWnd = null;
				m_debugWndModel.Dispose();
				m_debugWndModel = null;
			}
			if (ElementCache.Addon.CustomFunctions != null)
				foreach (var function in ElementCache.Addon.CustomFunctions)
					DevExpress.Data.Filtering.CriteriaOperator.UnregisterCustomFunction(function);
			ElementCache?.Dispose();
			SelectedTreeItem = null;
			TreeMainRoot = null;
			TreeRootItem = null;
			WeakEventManager<ERPConnection, NotificationEventArgs>.RemoveHandler(ElementCache.Addon.ERPConnection, "Notifications", ERPConnectionNotifications);
		}

		internal ERPDataInfo GetDataInfo(int applicationId)
		{
			// Builds the data info for one application id from the current cache contents.
			return ERPDataInfo.CreateFromElementCache(ElementCache, applicationId);
		}
	}
}

#pragma warning restore CS1591
