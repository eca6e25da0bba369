/*
 * Shows the tables of one management application as a tree node and lets the user add tables,
 * dashboards and edit the application's permission groups. Child items are built lazily from the
 * model's element cache, sorted by display name, and a linked collection keeps them in step by
 * matching table Id to item Id. New tables are collected through a dialog, saved on a background
 * task behind a wait window, then the children are resynced and the new item selected. Save,
 * revert and change tracking all go to the permission-groups model, which exists only after
 * EditControl has built it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
	internal class MgmtTableRootItem : TreeItemBase, IApplicationItem
	{
		/// <summary>
		/// Stays null until ChildItems is first read, so ReloadChildren does nothing before the
		/// node's children have been requested.
		/// </summary>
		private LinkedCollectionsTreeItem<MgmtTable, MgmtTableItem> _TableItemCol;

		private AppManagementModel _Model;

		private MgmtApplicationItem _AppItem;

		private MgmtApplication _Application;

		/// <summary>
		/// Held weakly so the control can be collected; EditControl builds a new control and model
		/// when the target is gone or this is null.
		/// </summary>
		private WeakReference<MgmtEditPermissionGroupsControl> _EditControl;

		/// <summary>
		/// Set only by EditControl; while null, HasChanged, CanSave and CanRevert return false and
		/// DoSave and DoRevert do nothing.
		/// </summary>
		private MgmtPermissionGroupsModel _PowerShellViewModel;

		public MgmtTableRootItem(MgmtApplication app, AppManagementModel model, MgmtApplicationItem parentItem)
			: base(parentItem, app.Id.ToString(), tr._("Tabellen"), app.Id.ToString())
		{
			_AppItem = parentItem;
			_Model = model;
			App = app;
			IconName = "DataTable";
		}

		/// <summary>
		/// Reload drops the edit control first, so the next EditControl read builds a model against
		/// the newly set application.
		/// </summary>
		public void SetApplication(MgmtApplication app)
		{
			App = app;
			Reload();
		}

		public void Reload()
		{
			DisposeEditControl();
			ReloadChildren();
		}

		public override int SortIndex => 10;

		private LinkedCollectionsTreeItem<MgmtTable, MgmtTableItem> TableItemCol()
		{
			if (_TableItemCol == null)
			{
				// An existing item matches a table when its Id string equals the table's Id; a
				// table with no match gets a new item from AddChild, and a matched item is handed
				// the table through SetTable.
				_TableItemCol = new LinkedCollectionsTreeItem<MgmtTable, MgmtTableItem>(_Model.ElementCache.GetApplicationTables(App.Id).OrderBy((MgmtTable a) => a.DisplayName), (MgmtTable a, MgmtTableItem b) => b.Id == a.Id.ToString(), AddChild, delegate(MgmtTable a, MgmtTableItem b)
				{
					b.SetTable(a);
				});
				// The collection was just created, so bindings on ChildItems must re-read it.
				RaisePropertyChanged("ChildItems");
			}
			return _TableItemCol;
		}

		public void ReloadChildren()
		{
			if (_TableItemCol != null)
			{
				// Passes a fresh, name-sorted list from the cache, reconciled against existing
				// items by the same Id rule as at creation.
				_TableItemCol.ChangeCollection(from a in _Model.ElementCache.GetApplicationTables(App.Id)
					orderby a.DisplayName
					select a);
				RaisePropertyChanged("ChildItems");
			}
		}

		public MgmtApplication App
		{
			get
			{
				return _Application;
			}
			private set
			{
				_Application = value;
			}
		}

		private void LocalOnAddTable(bool isDashboard)
		{
			// Gives the currently selected item the chance to save pending changes; if that is
			// declined, nothing is created.
			if (!_Model.AskForSave(_Model.SelectedTreeItem))
			{
				return;
			}
			CreateTable wdw = new CreateTable();
			wdw.IsDashboard = isDashboard;
			if (_Model.HelperService.HostDialog(wdw) != true)
			{
				return;
			}
			try
			{
				// Reading ChildItems creates the child collection if needed; names are compared
				// with exact string equality, so names differing only in case pass.
				if (ChildItems.OfType<MgmtTableItem>().Select((MgmtTableItem x) => x.Table.DisplayName)
					.Any((string z) => z == wdw.Table.DisplayName))
				{
					_Model.HelperService.Show(tr._("Eine Tabelle mit diesem Namen existiert bereits in dieser Anwendung."), tr._("Tabelle hinzufügen"), MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
				wdw.Table.ApplicationId = App.Id;
				MgmtTable createdTable = null;
				if (isDashboard)
				{
					// Dashboards start with six fixed string columns, each carrying a read-only
					// Options setting whose value is the text of true.
					wdw.Table.TableColumns = new MgmtTableColumn[6]
					{
						new MgmtTableColumn
						{
							DisplayName = "Aktion",
							State = MgmtChangeState.Created,
							Type = ERPDataType.ERPString,
							Configuration = new MgmtTableColumnConfiguration[1]
							{
								new MgmtTableColumnConfiguration
								{
									ConfigType = ERPConfigType.Options,
									IsReadOnly = true,
									Key = "Options",
									Value = true.ToString()
								}
							}
						},
						new MgmtTableColumn
						{
							DisplayName = "Nummer",
							State = MgmtChangeState.Created,
							Type = ERPDataType.ERPString,
							Configuration = new MgmtTableColumnConfiguration[1]
							{
								new MgmtTableColumnConfiguration
								{
									ConfigType = ERPConfigType.Options,
									IsReadOnly = true,
									Key = "Options",
									Value = true.ToString()
								}
							}
						},
						new MgmtTableColumn
						{
							DisplayName = "Name",
							State = MgmtChangeState.Created,
							Type = ERPDataType.ERPString,
							Configuration = new MgmtTableColumnConfiguration[1]
							{
								new MgmtTableColumnConfiguration
								{
									ConfigType = ERPConfigType.Options,
									IsReadOnly = true,
									Key = "Options",
									Value = true.ToString()
								}
							}
						},
						new MgmtTableColumn
						{
							DisplayName = "Bundesland",
							State = MgmtChangeState.Created,
							Type = ERPDataType.ERPString,
							Configuration = new MgmtTableColumnConfiguration[1]
							{
								new MgmtTableColumnConfiguration
								{
									ConfigType = ERPConfigType.Options,
									IsReadOnly = true,
									Key = "Options",
									Value = true.ToString()
								}
							}
						},
						new MgmtTableColumn
						{
							DisplayName = "Landkreis",
							State = MgmtChangeState.Created,
							Type = ERPDataType.ERPString,
							Configuration = new MgmtTableColumnConfiguration[1]
							{
								new MgmtTableColumnConfiguration
								{
									ConfigType = ERPConfigType.Options,
									IsReadOnly = true,
									Key = "Options",
									Value = true.ToString()
								}
							}
						},
						new MgmtTableColumn
						{
							DisplayName = "Straße",
							State = MgmtChangeState.Created,
							Type = ERPDataType.ERPString,
							Configuration = new MgmtTableColumnConfiguration[1]
							{
								new MgmtTableColumnConfiguration
								{
									ConfigType = ERPConfigType.Options,
									IsReadOnly = true,
									Key = "Options",
									Value = true.ToString()
								}
							}
						}
					};
					// Serialized as indented JSON with a single IsDashboard key, stored as the
					// table's extended configuration.
					Dictionary<string, object> defCfg = new Dictionary<string, object>();
					defCfg["IsDashboard"] = true;
					wdw.Table.ExtendedConfiguration = JsonConvert.SerializeObject(defCfg, Formatting.Indented);
				}
				WaitWindowStatus status = new WaitWindowStatus();
				status.WaitMessage = tr._("Tabelle wird angelegt...");
				// The save runs on the thread pool; createdTable is assigned from inside the task,
				// and WaitWindow.Show receives the task while displaying the status.
				Task saveTask = Task.Run(async delegate
				{
					createdTable = await _Model.ElementCache.SaveTable(wdw.Table, new WaitWindowProgressModel(status, _Model.HelperService));
				});
				WaitWindow.Show(status, saveTask, _Model.HelperService);
				// Resync first so the new table has an item to select.
				ReloadChildren();
				// The new item is found by comparing each child's table Id with the Id of the
				// table returned by SaveTable.
				_Model.SelectedTreeItem = ChildItems.OfType<MgmtTableItem>().FirstOrDefault((MgmtTableItem a) => a.Table.Id == createdTable.Id);
			}
			catch (Exception ex)
			{
				// Any failure while checking, building or saving is shown with its message and
				// then logged.
				_Model.HelperService.Show(ex.Message, tr._("Tabelle hinzufügen"), MessageBoxButton.OK, MessageBoxImage.Hand);
				Logging.WriteException(ex);
			}
		}

		public override ObservableCollection<IDynTreeItem> ChildItems => TableItemCol().Collection;

		/// <summary>
		/// A new toolbar model is built on each read; the main command adds a plain table, and the
		/// two sub-items add a plain table or a dashboard.
		/// </summary>
		public override ToolbarItemModel AddItem => new ToolbarItemModel
		{
			Name = tr._("Tabelle hinzufügen"),
			IconName = "DataTableAdd",
			Command = new DelegateCommand(OnAddTable),
			SubItems = new ToolbarItemModel[2]
			{
				new ToolbarItemModel
				{
					Name = tr._("Tabelle hinzufügen"),
					IconName = "DataTableAdd",
					Command = new DelegateCommand(delegate
					{
						LocalOnAddTable(isDashboard: false);
					})
				},
				new ToolbarItemModel
				{
					Name = tr._("Dashboard hinzufügen"),
					IconName = "DataTableAdd",
					Command = new DelegateCommand(OnAddDashboard)
				}
			}
		};

		public override bool HasChanged => PermissionGroupsModel()?.HasChanges ?? false;

		public override void DoSave()
		{
			if (CanSave())
			{
				PermissionGroupsModel()?.Save();
			}
		}

		public override bool CanSave()
		{
			return PermissionGroupsModel()?.CanSave ?? false;
		}

		public override void DoRevert()
		{
			PermissionGroupsModel()?.Revert();
		}

		public override bool CanRevert()
		{
			return PermissionGroupsModel()?.HasChanges ?? false;
		}

		public override Control EditControl
		{
			get
			{
				MgmtEditPermissionGroupsControl control = null;
				// A new control is built only when the application has permission groups and no
				// live control remains; with no permission groups, null is returned.
				if (App.PermissionGroups != null && _EditControl?.TryGetTarget(out control) != true)
				{
					control = new MgmtEditPermissionGroupsControl();
					// The application passed to the model is the first one the cache returns for
					// this Id, so First throws if the cache has none.
					PermissionGroupsModel(new MgmtPermissionGroupsModel(_Model, _Model.ElementCache.GetMgmtApplications(App.Id).First(), _AppItem));
					control.DataContext = PermissionGroupsModel();
					_EditControl = new WeakReference<MgmtEditPermissionGroupsControl>(control);
				}
				return control;
			}
		}

		public override void DisposeEditControl()
		{
			_EditControl = null;
		}

		/// <summary>
		/// Rollback discards the edit control and resyncs the children from the cache.
		/// </summary>
		public override void PerformRollback()
		{
			Reload();
		}

		/// <summary>
		/// Factory used by the linked collection for tables with no matching item.
		/// </summary>
		private MgmtTableItem AddChild(MgmtTable table)
		{
			return new MgmtTableItem(this, table, _Model);
		}

		private void OnAddTable()
		{
			this.LocalOnAddTable(isDashboard: false);
		}

		private void OnAddDashboard()
		{
			this.LocalOnAddTable(isDashboard: true);
		}
		private MgmtPermissionGroupsModel PermissionGroupsModel()
		{
			return _PowerShellViewModel;
		}

		private void PermissionGroupsModel(MgmtPermissionGroupsModel value)
		{
			_PowerShellViewModel = value;
		}
	}
}
