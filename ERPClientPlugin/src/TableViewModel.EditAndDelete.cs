/*
 * Reloads a list view's configuration and data, and drives the per-record actions of that list:
 * checking whether an edit or delete action may run for the selected rows, locking records,
 * building an edit model, showing the record dialog and deleting rows after confirmation.
 * ReloadInternal rebuilds columns, scheduler state and toolbar caches from a freshly loaded view,
 * then UpdateDataSource fills the grid on the dispatcher and reselects the previous rows by id.
 * DoEditDialog checks CanEditDialog, then locks records and calls GetModel on a worker thread
 * behind ShowLoading; HandleDialogState runs the dialog action, shows the dialog and reloads.
 * Failures on these paths go through LogAndPrintException, which logs and shows a warning on the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduling;
using DevExpress.Xpf.Scheduling.VisualData;
using DevExpress.Xpf.ReportDesigner;
using MelnoTec.Reporting;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Core;
using DevExpress.XtraRichEdit.Commands;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, IExportModel, IPrefilterModelParent
	{
		/// <summary>
		/// Applies a freshly loaded view definition. The order matters: ids are captured before
		/// anything changes, columns and scheduler info are built before View is assigned, and only
		/// then is the data source rebuilt, because UpdateDataSource reads View.Info and
		/// SchedulerInformation.
		/// </summary>
		void ReloadInternal(ERPView tmpView)
		{
			try
			{
				ShowLoading = true;

				// Ids are taken from the old selection so UpdateDataSource can select the same
				// rows again once the new data has arrived.
				var selectedIds = SelectedEntities.Select(it => it.__Id).Cast<object>().ToArray();

				if (View != null)
				{
					ExportView(tmpView);
				}

				// Cached preview columns belong to the previous definition; the timestamp of the
				// new definition is kept alongside it.
				m_documentPreviewColumns = null;
				m_viewTimestamp = tmpView.Timestamp;

				// Saved per-user settings, keyed by connection URI and view id; null when none are
				// stored, which also decides below whether the scheduler's default view type
				// applies.
				var viewSettingsData = ConfigHelper.GetView(Addon.Connection.URI.ToString(), m_view.Id.ToString());

				if (viewSettingsData != null)
				{
					// A stored scheduler view index sets both the active index and the initial
					// index.
					ActiveSchedulerViewIndex = m_initActiveSchedulerViewIndex = viewSettingsData.SchedulerViewIndex;
				}

				GridColumns = new ObservableCollection<IColumnInfo>(InitView(tmpView, viewSettingsData));

				// A view counts as a dashboard when it has an integer id column and an ObjectName
				// column; CanEditDialog and GetModel then use the dashboard rules.
				IsDashboardView = GridColumns.Any(a => a.ColumnName == IdColumn.ColName && a.DataType == ERPDataType.Int) &&
								  GridColumns.Any(a => a.ColumnName == nameof(DashboardViewEntity.ObjectName));

				m_view = tmpView;

				// Reads the "extViewConfig" token of the extended configuration JSON; a missing
				// configuration or token yields null, so groups are not expanded.
				var extendedConfig = Helper.ToJObject(m_view.Info.Configuration.ExtendedConfiguration)?.SelectToken("extViewConfig")?.ToObject<ExtViewOptions>();
				AutoExpandAllGroups = extendedConfig?.AutoexpandGroups ?? false;

				SchedulerInformation = GetSchedulerInformation();

				// The scheduler's default view type is applied only when no saved settings exist;
				// a stored SchedulerViewIndex, applied above, takes precedence.
				if (viewSettingsData == null && SchedulerInformation != null)
				{
					// Maps the configured view type to the scheduler's view index: Day 0, WorkWeek
					// 1, Week 2, Month 3, Timeline 4. Any other type leaves the index unchanged.
					switch (SchedulerInformation.ViewType)
					{
						case ViewTypes.Day:
							SetViewIndex(0);
							break;
						case ViewTypes.WorkWeek:
							SetViewIndex(1);
							break;
						case ViewTypes.Week:
							SetViewIndex(2);
							break;
						case ViewTypes.Month:
							SetViewIndex(3);
							break;
						case ViewTypes.Timeline:
							SetViewIndex(4);
							break;
					}
				}

				View = tmpView;

				UpdateDataSource(selectedIds);

				ViewReloaded?.Invoke(this, EventArgs.Empty);
				Reloaded?.Invoke(this, EventArgs.Empty);

				// Cached toolbar and context menu lists were built from the previous view's
				// actions; they are cleared and change notifications are raised for the three
				// bound properties.
				m_toolbarActionsMainWindow = null;
				m_toolbarActions = null;
				m_contextMenuItems = null;
				m_newContextMenuItems = null;
				RaisePropertiesChanged(nameof(ToolbarActions), nameof(ContextMenuItems), nameof(NewContextMenuItems));
				// CSV and Excel export are offered only for plain grid views (no scheduler) that
				// define the matching export action.
				IsCSVExportSupported = SchedulerInformation == null && ViewActionHelper.GetCSVExportAction(ViewActions) != null;
				IsExcelExportSupported = SchedulerInformation == null && ViewActionHelper.GetExcelExportAction(ViewActions) != null;
			}
			catch (Exception ex)
			{
				// Any failure while applying the view is logged and shown as a load error;
				// ShowLoading is reset in the finally block in both cases.
				Logging.WriteException(ex);

				PrintError(tr._("Viewconfiguration could not be loaded: {0}", ex.Unwrap().Message));
			}
			finally
			{
				ShowLoading = false;
			}
			// Sits outside the try block, so the view configuration is pushed even when loading
			// failed.
			PushViewConfiguration();
		}

		/// <summary>
		/// The queryable is built on the calling thread; materialising it and assigning the grid
		/// and scheduler sources happen on the dispatcher. Ids are reselected only for grid views,
		/// and a null ids array skips reselection.
		/// </summary>
		private void UpdateDataSource(object[] ids)
		{
			var tmpDataSource = Addon.ERPConnection.GetViewQuerable(View.Info, ViewActions.ViewRef, ServerFilter, true);
			Dispatcher.BeginInvoke(() =>
			{
				try
				{
					m_dataSource = tmpDataSource.GetDataSource();
					DataSource = m_dataSource.Data;
					SchedulerDataSource = tmpDataSource.Queryable;

					if (ids != null && SchedulerInformation == null)
					{
						SelectByKey(IdColumn.ColName, true, ids);
					}
				}
				catch (Exception ex)
				{
					// Exceptions inside the dispatcher callback are logged and shown here; they do
					// not reach the caller of UpdateDataSource.
					LogAndPrintException(ex);
				}
			});
		}

		/// <summary>
		/// Null is ignored so callers can pass an optional exception; the message shown is that of
		/// the unwrapped exception.
		/// </summary>
		private void LogAndPrintException(Exception ex)
		{
			if (ex == null)
			{
				return;
			}
			Logging.WriteException(ex);
			PrintError(ex.Unwrap().Message);
		}

		/// <summary>
		/// The message box is queued on the dispatcher, so worker threads can call this; without a
		/// HelperService nothing is shown.
		/// </summary>
		private void PrintError(string msg)
		{
			if (HelperService != null)
			{
				Dispatcher.BeginInvoke(() =>
				{
					HelperService.ShowMessage(msg, tr._("Load Error"), MessageButton.OK, MessageIcon.Warning);
				});
			}
		}

		public event EventHandler Reloaded;

		/// <summary>
		/// Decides whether an action may run for the given rows. Example: an Edit action with
		/// SingleEntityOnly and two rows returns false; with one row it goes on to the condition
		/// field check. When a ConditionField is set, every row must hold the boolean true in that
		/// field; null, a non-boolean value or false rejects the action.
		/// </summary>
		public bool CanEditDialog(ERPViewAction action, params ERPViewEntity[] entities)
		{
			action = GetActiveViewAction(action);
			if (action == null || View == null) return false;
			if (action.UseWholeView)
			{
				// Aktion für die gesamte Ansicht
				return HasEntitites(true);
			}
			if (action.ActionType == ERPActionType.EditForeignEntity || action.ActionType == ERPActionType.EditReferenceEntityMultiple)
			{
				// Aktion benötigt Auswahl wenn 'UseWholeView' nicht gesetzt ist
				if (entities is not { Length: > 0 })
					return false;

				// Falls nur eine Entität ausgewählt sein muss
				if (action.SingleEntityOnly && entities.Length != 1)
					return false;
			}
			// New accepts zero or one row; the single row's id becomes the context id in GetModel.
			if (action.ActionType == ERPActionType.New)
			{
				if (entities is { Length: > 1 })
				{
					return false;
				}
			}
			else if (action.ActionType == ERPActionType.Edit || action.ActionType == ERPActionType.EditReferenceEntity ||
					 action.ActionType == ERPActionType.EditCopy || action.ActionType == ERPActionType.Delete)
			{
				// Aktion benötigt Auswahl
				if (entities is not { Length: > 0 })
					return false;

				// Falls nur eine Entität ausgewählt sein muss
				if (action.SingleEntityOnly && entities.Length != 1)
					return false;
			}
			// Copy, Substitute and DeleteReferenceEntity skip the condition field check, but are
			// refused while any prefilter has a ValueId set.
			var canAccessRowsForDashboard = (action.ActionType == ERPActionType.Copy || action.ActionType == ERPActionType.Substitute ||
									action.ActionType == ERPActionType.DeleteReferenceEntity);
			if (!canAccessRowsForDashboard)
			{
				if (!string.IsNullOrEmpty(action.ConditionField))
				{
					foreach (var entity in entities)
					{
						var conditionValue = EntityCopyHelper.GetValue(entity, action.ConditionField);
						if (conditionValue == null || !(conditionValue is bool) || !(bool)conditionValue)
						{
							return false;
						}
					}
				}
			}
			else if (Prefilters?.Any(p => p.ValueId != null) == true) return false;
			if (IsDashboardView)
			{
				if (canAccessRowsForDashboard)
					return false;

				// On a dashboard, every selected row must have the same integer id and the same
				// ObjectName once "action_" is removed. Example: ids 5 and 5 with names
				// "action_order" and "order" both reduce to "order", so the action is allowed.
				var entityIds = entities.Select(a => a.GetValue(IdColumn.ColName)).OfType<int>().ToArray();
				int? entityActionType = entityIds.FirstOrDefault();

				var entityObjects = entities.Select(a => a.GetValue(nameof(DashboardViewEntity.ObjectName))).OfType<string>()
					.Select(a => a.Replace("action_", "")).ToArray();
				string entityObject = entityObjects.FirstOrDefault();

				return entityActionType != null && entityIds.All(a => a == entityActionType) &&
					   entityObjects.All(a => a == entityObject);
			}
			return true;
		}

		/// <summary>
		/// An action has a dialog action when its DialogAction text is non-empty;
		/// ExecuteDialogAction runs nothing otherwise.
		/// </summary>
		bool HasDialogAction(ERPViewAction action)
		{
			return !string.IsNullOrEmpty(action?.DialogAction);
		}

		/// <summary>
		/// Only the listed action types lock their records before the dialog opens; for all other
		/// types DoEditDialog creates no lock dictionary.
		/// </summary>
		bool ActionRequiresLock(ERPViewAction action)
		{
			if (action == null) return false;

			switch (action.ActionType)
			{
				case ERPActionType.Default:
				case ERPActionType.Edit:
				case ERPActionType.Create:
				case ERPActionType.New:
				case ERPActionType.EditForeignEntity:
				case ERPActionType.Execute:
				case ERPActionType.ExecuteMultiple:
				case ERPActionType.Import:
				case ERPActionType.Delete:
				case ERPActionType.FlaggedDelete:
					return true;
			}
			return false;
		}

		#region Scheduler Actions

		public DateTimeRange SelectedInterval
		{
			get { return GetValue<DateTimeRange>(); }
			set { SetValue(value); }
		}

		#endregion

		#region Dialog commands

		/// <summary>
		/// Builds the edit model in four ways: dashboard rows, New, foreign or reference entities,
		/// and the table's own records. In the dashboard case the record id comes from the first
		/// row and the action types from all rows; with no id or no integer action types no model
		/// is built.
		/// </summary>
		EntityEditModel GetModel(ERPViewAction action, ERPViewEntity[] entities, ERPLockDictionary entityLockDict, string actionParam = null)
		{
			if (IsDashboardView)
			{
				var recordId = EntityCopyHelper.GetValue(entities.FirstOrDefault(), IdColumn.ColName) as int?;
				var actionType = EntityCopyHelper.GetValue(entities.FirstOrDefault(), nameof(DashboardViewEntity.ActionType)) as string;

				if (string.IsNullOrEmpty(actionType))
					actionType = DashboardViewEntity.TYPE_DASHBOARD_ACTION;

				var actionTypes = entities.Select(a => a.GetValue(nameof(DashboardViewEntity.ActionType))).OfType<int>().ToArray();

				if (recordId == null)
					return null;

				if (!actionTypes.Any())
					return null;
				
				var tmpView = Addon.ERPConnection.GetViews(recordId.Value).FirstOrDefault();
				if (tmpView == null)
				{
					throw new Exception(tr._("Die Ansicht wurde nicht gefunden"));
				}

				var container = new DashboardEntityContainer(tmpView, this, actionType, actionTypes);

				// When the dashboard container has no action, a data reload is queued on the
				// dispatcher and no dialog is opened.
				if (!container.HasAction)
				{
					Dispatcher.BeginInvoke(() =>
					{
						ReloadDataSource();
					});
					return null;
				}

				var entitiesForEdit = container.GetEntities();

				// No editable entities: with one action type the user is asked to select a record;
				// with several, the rows mix permissions.
				if (entitiesForEdit == null)
				{
					if (actionTypes.Length == 1)
					{
						throw new Exception(tr._("Zum Bearbeiten muss ein Datensatz ausgewählt werden"));
					}

					throw new Exception(tr._("Die Berechtigungen dürfen nicht gemischt werden"));
				}
				return new EntityEditModel(Addon, Dispatcher, entityLockDict, false, entitiesForEdit, container);
			}

			if (action.ActionType == ERPActionType.New)
			{
				int? contextId = null;
				// The context id is set only when exactly one row is selected; otherwise the new
				// record is created without context.
				if (entities?.Length == 1) contextId = entities[0].__Id;

				var container = new CreateForeignEntityContainer(Addon, this, View, action, contextId);
				return new EntityEditModel(Addon, Dispatcher, entityLockDict, true, new[] { container.CreateNewEntity() }, container);
			}

			if (action.ActionType == ERPActionType.EditForeignEntity || action.ActionType == ERPActionType.EditReferenceEntityMultiple)
			{
				if (entities?.Length < 1)
					return null;

				var multi = action.ActionType == ERPActionType.EditReferenceEntityMultiple;
				// Referenced records are loaded through the action's DialogRef using the ids of
				// the selected rows.
				var refEntities = Addon.ERPConnection.GetEntities(action.DialogRef, entities.Select(a => a.__Id).ToArray()).ToArray();
				var container = new EditReferenceEntityContainer(Addon, HelperService, action, ViewActions, View.Info.TranslationInfo);
				return new EntityEditModel(Addon, Dispatcher, entityLockDict, false, refEntities, container, actionParam: actionParam);
			}

			var readOnly = false;
			var created = false;

			ActionEntityContainer dataContainer;

			// Copy, Substitute and EditCopy pass the action first and the default edit action
			// second, and open read-only; Edit passes the default create action first; every other
			// type passes null first and marks the model as created.
			if (action.ActionType == ERPActionType.Copy || action.ActionType == ERPActionType.Substitute)
			{
				dataContainer = new TableViewActionEntityContainer(this, action, ViewActionHelper.GetDefaultEditAction(ViewActions, Addon));
				readOnly = true;
			}
			else if (action.ActionType == ERPActionType.Edit)
			{
				dataContainer = new TableViewActionEntityContainer(this, ViewActionHelper.GetDefaultCreateAction(ViewActions, Addon), action);
			}
			else if (action.ActionType == ERPActionType.EditCopy)
			{
				dataContainer = new TableViewActionEntityContainer(this, action, ViewActionHelper.GetDefaultEditAction(ViewActions, Addon));
				readOnly = true;
			}
			else
			{
				dataContainer = new TableViewActionEntityContainer(this, null, action);
				created = true;
			}

			Helper.Checkpoint(DisplayName, nameof(GetModel), 1344, nameof(TableViewModel));
			var entitiesEdit = dataContainer.GetEntites(action, entities.Select(it => it.__Id).ToArray());
			Helper.Checkpoint(DisplayName, nameof(GetModel), 1346, nameof(TableViewModel));

			var retval = new EntityEditModel(Addon, Dispatcher, entityLockDict, created, entitiesEdit,
				dataContainer, readOnly: readOnly, actionParam: actionParam);
			Helper.Checkpoint(DisplayName, nameof(GetModel), 1348, nameof(TableViewModel));
			return retval;
		}

		/// <summary>
		/// Führt die DialogAction asynchron aus (muss im UI Thread aufgerufen werden. Zeigt einen Lade-Dialog bis die Action ausgeführt ist.
		/// </summary>
		/// <param name="action"></param>
		/// <param name="entities"></param>
		public void DoEditDialogAsync(ERPViewAction action, params ERPViewEntity[] entities)
		{
			// Starts the dialog without awaiting it, with reselection enabled and no callback;
			// failures are handled inside DoEditDialog.
			DoEditDialog(action, true, null, null, entities);
		}

		/// <summary>
		/// Runs validation, locking and model building behind the loading indicator, with locking
		/// and model building on a worker thread. New skips locking because no existing records are
		/// involved. If any step fails, the locks taken so far are released and no dialog follows.
		/// When model building yields no model, nothing further happens.
		/// </summary>
		public async Task DoEditDialog(ERPViewAction action, bool doSelection, string actionParam, Func<EntityEditModel, Task, WaitWindowStatus, bool> callback, params ERPViewEntity[] entities)
		{
			try
			{
				EntityEditModel model = null;
				ERPLockDictionary lockDict = null;

				await ExecuteAsync(async () =>
				{
					if (!CanEditDialog(action, entities))
						throw new Exception(tr._("Zum Bearbeiten muss ein Datensatz ausgewählt werden"));

					return await Task.Run(() =>
					{
						Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1369, nameof(TableViewModel));
						// Locks erstellen
						lockDict = ActionRequiresLock(action) ? new ERPLockDictionary(Addon) : null;
						try
						{
							Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1378, nameof(TableViewModel));
							
							if (action.ActionType != ERPActionType.New)
							{
								Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1383, nameof(TableViewModel));
								lockDict?.AcquireLock(action.DialogRef, SourceId, entities.Select(e => e.__Id).ToArray());
							}

							Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1399, nameof(TableViewModel));
							model = GetModel(action, entities, lockDict, actionParam);
							Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1401, nameof(TableViewModel));
							model.HelperService = HelperService;
							Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1404, nameof(TableViewModel));
							return model != null;
						}
						catch (Exception ex)
						{
							LogAndPrintException(ex);

							// Releasing the locks can itself fail; the user is then told that the
							// lock remains and must be removed by an administrator.
							if (lockDict != null)
							{
								try
								{
									lockDict.ReleaseAllLocks();
								}
								catch (Exception)
								{
									PrintError(tr._("Die Sperre konnte nicht aufgehoben werden. Bitte wenden Sie sich an Ihren Administrator!"));
								}

								lockDict = null;
							}

							model = null;
						}
						return false;
					});
				});

				if (model != null)
				{
					Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1429, nameof(TableViewModel));
					// The reload passed here refreshes only the data source, not the view
					// configuration.
					var task = HandleDialogState(model, action, doSelection, callback, () => ReloadDataSource());
					Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1431, nameof(TableViewModel));
					await task;
					Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1433, nameof(TableViewModel));
				}
			}
			catch (Exception ex)
			{
				LogAndPrintException(ex);
			}
			Helper.Checkpoint(DisplayName, nameof(DoEditDialog), 1443, nameof(TableViewModel));
		}

		/// <summary>
		/// Returns true when there is no dialog action to run. For lock-requiring actions on a
		/// read-only model it refuses: new records get the "execution not possible" text, existing
		/// ones the "editing not possible" text, with singular or plural by entity count.
		/// </summary>
		bool ExecuteDialogAction(EntityEditModel model, ERPViewAction action)
		{
			if (!HasDialogAction(action))
			{
				return true;
			}

			if (ActionRequiresLock(action) && model.IsReadOnly)
			{
				if (model.Entities.Any(a => a.State == EntityState.New))
				{
					PrintError(tr.P_("Datensatz gesperrt, Ausführung der Aktion nicht möglich", "Datensätze gesperrt, Ausführung der Aktion nicht möglich",
						model.Entities?.Length ?? 0));
					return false;
				}
				else
				{
					PrintError(tr.P_("Datensatz gesperrt, Bearbeitung nicht möglich", "Datensätze gesperrt, Bearbeitung nicht möglich",
						model.Entities?.Length ?? 0));
					return false;
				}
			}

			model.HelperService = HelperService;
			model.DoExecuteAction(action.DialogAction);
			return true;
		}

		/// <summary>
		/// Wraps already created entities in a model flagged as created, using the given action and
		/// the view's default edit action.
		/// </summary>
		EntityEditModel GetModelForCreatedEntities(ERPLockDictionary entityLockDict, ERPViewAction action, ERPEntity[] newEntities)
		{
			var dataContainer = new TableViewActionEntityContainer(this, action, ViewActionHelper.GetDefaultEditAction(ViewActions, Addon));
			return new EntityEditModel(Addon, Dispatcher, entityLockDict, true, newEntities, dataContainer);
		}

		/// <summary>
		/// Runs a step of a dialog action (locking the records, building the edit model) behind the list screen's
		/// loading indicator.
		/// </summary>
		private async Task<bool> ExecuteAsync(Func<Task<bool>> step)
		{
			ShowLoading = true;
			try
			{
				return await step();
			}
			finally
			{
				ShowLoading = false;
			}
		}

		/// <summary>
		/// After the edit model of an action is built: runs the action's dialog action, then shows the record dialog
		/// unless the caller's callback handles the model itself (it gets the model, a task that completes when the
		/// dialog is done and the wait status it works behind, and returns whether the dialog is to be shown);
		/// afterwards the list is reloaded and, with doSelection, the records of the model are selected.
		/// </summary>
		private async Task HandleDialogState(EntityEditModel model, ERPViewAction action, bool doSelection, Func<EntityEditModel, Task, WaitWindowStatus, bool> callback, Action reload)
		{
			// Completed in the finally block so a callback waiting on it is released even after an
			// early return or an exception; reload and reselection run in every case too.
			var done = new TaskCompletionSource<object>();
			try
			{
				if (!ExecuteDialogAction(model, action))
				{
					return;
				}

				bool showDialog = action.ShowDialog;
				if (callback != null)
				{
					var status = new WaitWindowStatus();
					// The callback runs on a worker thread behind a wait window, and its return
					// value replaces the action's ShowDialog setting.
					WaitWindow.Show(status, Task.Run(() => showDialog = callback(model, done.Task, status)), HelperService);
				}

				if (showDialog)
				{
					await OpenEntityEditDialogAsync(model);
				}
			}
			finally
			{
				done.TrySetResult(null);
				reload();
				if (doSelection && model.Entities?.Length > 0)
				{
					// Reselects the edited records by their entity Id so the user sees them after
					// the reload.
					SelectByKey(IdColumn.ColName, true, model.Entities.Select(e => (object)e.Id).ToArray());
				}
			}
		}

		#region Löschen (Delete)

		/// <summary>
		/// Asks for confirmation (one text for a single row, a counted text for several), then
		/// deletes on a worker thread behind a wait window. If any row is locked, the whole delete
		/// is abandoned after a short notice. Otherwise the records are loaded through the delete
		/// action's DialogRef, marked Delete and saved together.
		/// </summary>
		public void DoDelete(params ERPViewEntity[] entities)
		{
			if (entities == null || entities.Length == 0) return;
			var message = entities.Length == 1
				? tr._("Objekt wirklich löschen?")
				: tr._("Sollen die {0} markierten Datensätze wirklich gelöscht werden?", entities.Length);

			if (HelperService.ShowMessage(message, tr._("Löschen"), MessageButton.YesNo, icon: MessageIcon.Warning) !=
				MessageResult.Yes)
				return;
			try
			{
				var hasErrors = false;

				var task = Task.Run(() =>
				{
					foreach (var entity in entities)
					{
						if (Addon.IsEntityLocked(SourceId, entity.__Id))
						{
							WaitWindow.Show(tr._("Datensatz gesperrt, Vorgang wird abgebrochen"), Task.Run(() =>
							{
								Thread.Sleep(1500);
							}), HelperService);
							return;
						}
					}

					WaitWindow.Show(tr._("Vorgang wird ausgeführt"), Task.Run(() =>
					{
						try
						{
							var action = GetActiveViewAction(ViewActions?.GetDeleteAction());
							if (action == null) throw new Exception(tr._("Es ist keine Löschung möglich"));
							var viewEntities = Addon.ERPConnection.GetEntities(action.DialogRef,
								entities.Select(it => it.__Id).ToArray());
							foreach (var e in viewEntities)
								e.State = EntityState.Delete;

							var task = Addon.ERPConnection.SaveEntities(action.DialogRef, viewEntities);
							task.Wait();

							// Set only after the save has completed without an exception; the
							// deleted rows are then removed from the selection.
							hasErrors = true;
						}
						catch (Exception ex)
						{
							LogAndPrintException(ex);
						}

					}), HelperService);
				});
				WaitWindow.Show(tr._("Vorgang wird ausgeführt"), task, HelperService);

				if (hasErrors)
				{
					var ids = entities.Select(a => a.__Id).ToArray();
					SelectedEntities.RemoveAll(p => ids.Contains(p.__Id));
				}
			}
			catch (Exception ex)
			{
				LogAndPrintException(ex);
			}
			finally
			{
				// The list is reloaded after an abandoned, failed or completed delete; declining
				// the confirmation returns before this point.
				ReloadDataSource();
			}
		}

		/// <summary>
		/// A delete action set to UseWholeView only needs the view to have rows. Otherwise at least
		/// one row is required, none may have a null parent id, and with a ConditionField every row
		/// must hold true in it.
		/// </summary>
		public bool CanDelete(params ERPViewEntity[] entities)
		{
			var deleteAction = ViewActions?.GetDeleteAction();
			if (deleteAction?.UseWholeView == true)
			{
				// Aktion für die gesamte Ansicht
				return HasEntitites(true);
			}
			// Rows with a null parent id cannot be deleted. UseWholeView was already handled
			// above, so the UseWholeView check below is reached only when it is false.
			if (deleteAction == null || entities == null || entities.Length == 0 ||
				entities.Any(it => it.GetValue("__IsParentIdNull") as bool? == true)) return false;
			if (deleteAction.UseWholeView)
			{
				// Aktion für die gesamte Ansicht
				return HasEntitites(true);
			}
			if (!string.IsNullOrEmpty(deleteAction.ConditionField))
			{
				foreach (var entity in entities)
				{
					var conditionValue = EntityCopyHelper.GetValue(entity, deleteAction.ConditionField);
					if (conditionValue == null || !(conditionValue is bool) || !(bool)conditionValue)
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Works like DoDelete but uses the view's destroy action, and the confirmation adds that
		/// the deletion cannot be undone; the count fills both the plural choice and the
		/// placeholder.
		/// </summary>
		public void DoDestroy(params ERPViewEntity[] entities)
		{
			if (entities == null || entities.Length == 0) return;
			var tmpMessage = tr.P_("Sollen der markierte Datensatz wirklich endgültig gelöscht werden",
				"Sollen die {0} markierten Datensätze wirklich endgültig gelöscht werden?",
				entities.Length, entities.Length);
			if (HelperService.ShowMessage(tmpMessage + "\n" + tr._("Der Löschvorgang kann nicht rückgängig gemacht werden!"),
					tr._("Löschen"),
					MessageButton.YesNo, icon: MessageIcon.Warning) != MessageResult.Yes)
				return;

			try
			{
				var hasErrors = false;

				var task = Task.Run(() =>
				{
					foreach (var entity in entities)
					{
						if (Addon.IsEntityLocked(SourceId, entity.__Id))
						{
							WaitWindow.Show(tr._("Datensatz gesperrt, Vorgang wird abgebrochen"), Task.Run(() =>
							{
								Thread.Sleep(1500);
							}), HelperService);
							return;
						}
					}

					WaitWindow.Show(tr._("Vorgang wird ausgeführt"), Task.Run(() =>
					{
						try
						{
							var action = GetActiveViewAction(ViewActionHelper.GetDestroyAction(ViewActions));
							if (action == null) throw new Exception(tr._("Es ist keine Löschung möglich"));
							var viewEntities = Addon.ERPConnection.GetEntities(action.DialogRef,
								entities.Select(it => it.__Id).ToArray());
							foreach (var e in viewEntities)
								e.State = EntityState.Delete;

							var task = Addon.ERPConnection.SaveEntities(action.DialogRef, viewEntities);
							task.Wait();

							hasErrors = true;
						}
						catch (Exception ex)
						{
							LogAndPrintException(ex);
						}
					}), HelperService);
				});
				WaitWindow.Show(tr._("Vorgang wird ausgeführt"), task, HelperService);

				// Rows whose deletion was saved are removed from the selection before the reload
				// runs.
				if (hasErrors)
				{
					var ids = entities.Select(a => a.__Id).ToArray();
					SelectedEntities.RemoveAll(p => ids.Contains(p.__Id));
				}
			}
			catch (Exception ex)
			{
				LogAndPrintException(ex);
			}
			finally
			{
				ReloadDataSource();
			}
		}
		#endregion
		#endregion

	}
}
