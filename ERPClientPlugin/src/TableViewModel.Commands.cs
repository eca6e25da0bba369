/*
 * Command handlers for the ERP table view model. Scheduler navigation only raises events. File,
 * scan and mail imports call helper classes and then reload the data source, and barcode printing
 * opens a hosted dialog. ExecuteAction is the central dispatcher: it resolves the default row
 * action, checks availability, looks the action up by name and routes it by ERPActionType to the
 * matching Can/Do pair. The copy context menu lists are built on first access and cached in
 * fields. The import, template, scan and link handlers log caught exceptions and show the
 * unwrapped message instead of rethrowing.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scan_Import;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DevExpress.Xpf.Core;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class TableViewModel:ERPGridModelBase, IToolbarActionContainer, IExportModel, IPrefilterModelParent
	{
		#region --- Methods ---
		public void SetViewIndex(int idx)
		{
			ActiveSchedulerViewIndex = idx;
		}

		/// <summary>
		/// Returns false for the index that is already active, so the command for the current view
		/// is disabled.
		/// </summary>
		public bool CanSetViewIndex(int idx)
		{
			return ActiveSchedulerViewIndex != idx;
		}
		/// <summary>
		/// The navigation methods only raise events; the null-conditional invoke makes them do
		/// nothing when no handler is subscribed.
		/// </summary>
		public void SchedulerMoveBack()
		{
			SchedulerNaviageBackward?.Invoke(this, EventArgs.Empty);
		}
		public void SchedulerMoveFore()
		{
			SchedulerNavigateForeward?.Invoke(this, EventArgs.Empty);
		}
		public void GoToDate()
		{
			SchedulerGoToDate?.Invoke(this, EventArgs.Empty);
		}
		public void GoToToday()
		{
			SchedulerGoToToday?.Invoke(this, EventArgs.Empty);
		}

		public List<ToolbarItemModel> ToolbarActions
		{
			get
			{
				// The value read here is discarded. The getter returns m_toolbarActions, so it
				// stays null unless reading MainWindowToolbarActions assigns that field.
				if (null == m_toolbarActions)
				{
					var _ = MainWindowToolbarActions;
				}
				return m_toolbarActions;
			}
		}


		private void DoImport(ERPViewAction _action)
		{
			// The passed action is replaced by whatever GetActiveViewAction returns before the
			// import uses it.
			_action = GetActiveViewAction(_action);
			try
			{
				FileImportHelper.DoImport(this.View, this.HelperService, this.Addon, _action);
				// The reload runs only when the import does not throw; after a failure the grid
				// keeps its current data.
				ReloadDataSource();
			}
			catch (Exception e)
			{
				Logging.WriteException(e);
				HelperService.ShowMessage(e.Unwrap().Message, tr._("Error"), MessageButton.OK, MessageIcon.Error);
			}

		}

		private void DownloadTemplate(ERPViewAction _action)
		{
			_action = GetActiveViewAction(_action);
			try
			{
				FileImportHelper.DownloadTemplate(this.Addon, this.View, _action);
			}
			catch (Exception e)
			{
				Logging.WriteException(e);
				HelperService.ShowMessage(e.Unwrap().Message, tr._("Error"), MessageButton.OK, MessageIcon.Error);
			}

		}

		public void PrintBarcodes(ERPViewAction _action)
		{
			// A null action shows an error and returns before any dialog is built.
			if(null == _action)
			{
				HelperService.ShowMessage(tr._("The Actions for printing barcodes are unknown. Please contact your administrator"), tr._("Error"), MessageButton.OK, MessageIcon.Error);
				return;
			}

			ERPViewEntity _entity = null;
			// An entity is passed to the dialog only when exactly one row is selected; zero or
			// several selected rows give null.
			if (null != SelectedEntities && 1 == SelectedEntities.Count)
			{
				_entity = SelectedEntities.FirstOrDefault();
			}

			// Only barcode profiles are handed to the dialog.
			IEnumerable<ERPScanProfile> scanProfiles = ViewActionHelper.GetScanProfiles(this.ViewActions).Where(a => a.IsBarcodeProfile);
			PrintBarcodeModel _data = new PrintBarcodeModel(Addon, scanProfiles, _action, true, _entity);

			PrintBarcodeDlg _dlg = new PrintBarcodeDlg();
			_dlg.DataContext = _data;
			// host dialog with parent window
			HelperService.HostDialog(_dlg);

		}

		/// <summary>
		/// True when a barcode profile exists and either some profile creates new entries or
		/// exactly one row is selected. For example, if every profile has AddToExistingEntry set
		/// and two rows are selected, it returns false.
		/// </summary>
		public bool CanPrintBarcodes()
		{
			IEnumerable<ERPScanProfile> scanProfiles = ViewActionHelper.GetScanProfiles(this.ViewActions);
			if(null == scanProfiles || !scanProfiles.Any())
			{
				return false;
			}

			ERPScanProfile _scanAction = scanProfiles.FirstOrDefault(a => a.IsBarcodeProfile);
			if(null == _scanAction)
			{
				return false;
			}

			// This check looks at all scan profiles, not only the barcode ones found above.
			if(scanProfiles.Any(a => !a.AddToExistingEntry))
			{
				return true;
			}

			if(null != SelectedEntities && 1 == SelectedEntities.Count)
			{
				return true;
			}
			return false;
		}

		public void ScanImport(ERPViewAction _action)
		{
			_action = GetActiveViewAction(_action);

			// The importer is created outside the try block, so exceptions from its constructor
			// are not caught here.
			ScanImporter Imp = new ScanImporter(this.HelperService, _action, false, View.Id);
			try
			{
				Imp.Import(this.Addon);
			}
			catch (Exception e)
			{
				Logging.WriteException(e);
				HelperService.ShowMessage(e.Unwrap().Message, tr._("Error"));
			}

			// The reload runs after both a successful and a failed import.
			ReloadDataSource();
		}

		public void DirectScan(ERPViewAction _action)
		{
			// A null action shows an error and stops before GetActiveViewAction or any importer is
			// used.
			if(null == _action)
			{
				HelperService.ShowMessage(tr._("The Actions for printing barcodes are unknown. Please contact your administrator"), tr._("Error"), MessageButton.OK, MessageIcon.Error);
				return;
			}
			_action = GetActiveViewAction(_action);
			try
			{
				DirectScanImporter Imp = new DirectScanImporter(this.HelperService, this.Addon, _action, false);
				// DIRECT_SCAN_IMPORT passes no entity, so a new entry is created.
				// DIRECT_SCAN_IMPORT_EDIT needs exactly one selected entity. Any other type
				// imports nothing but still reloads.
				if (_action.ActionType == ERPActionType.DIRECT_SCAN_IMPORT)
				{
					Imp.Import(View.Id, null);
				}
				else if (_action.ActionType == ERPActionType.DIRECT_SCAN_IMPORT_EDIT)
				{
					if (SelectedEntities?.Count == 1)
					{
						Imp.Import(View.Id, SelectedEntities.FirstOrDefault());
					}
					else
					{
						Logging.WriteError(tr._("No entities selected."));
						HelperService.ShowMessage(tr._("Entities need to be selected to be processed by this action"), tr._("Error"));
					}
				}
			}


			catch (Exception e)
			{
				Logging.WriteException(e);
				HelperService.ShowMessage(e.Unwrap().Message, tr._("Error"));
			}

			// Reloads in every case, including errors and a missing selection.
			ReloadDataSource();
		}
		/// <summary>
		/// Needs at least one direct profile. The import type also needs a direct profile that does
		/// not add to existing entries. The edit type needs one that does, plus exactly one
		/// selected row.
		/// </summary>
		public bool CanDirectScan(ERPViewAction _action)
		{
			_action = GetActiveViewAction(_action);
			IEnumerable<ERPScanProfile> scanProfiles = ViewActionHelper.GetScanProfiles(this.ViewActions);
			if (null == scanProfiles || !scanProfiles.Any())
			{
				return false;
			}

			ERPScanProfile _scanAction = scanProfiles.FirstOrDefault(a => a.IsDirectProfile);
			if (null == _scanAction)
			{
				return false;
			}

			if (_action.ActionType == ERPActionType.DIRECT_SCAN_IMPORT &&
				scanProfiles.Any(a => a.IsDirectProfile && !a.AddToExistingEntry))
			{
				return true;
			}

			if (_action.ActionType == ERPActionType.DIRECT_SCAN_IMPORT_EDIT &&
				scanProfiles.Any(a => a.IsDirectProfile && a.AddToExistingEntry))
			{
				if (null != SelectedEntities && 1 == SelectedEntities.Count)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// True only if every entity has the same ViewRefKey value. Two nulls compare as equal
		/// under lifted int? comparison, so for values 5, 5 and null the result is false.
		/// </summary>
		public bool CanOpenLink(ERPViewEntity[] entities)
		{
			if (null == entities || entities.Length == 0)
			{
				return false;
			}
			int? _viewRef = EntityCopyHelper.GetValue(entities.FirstOrDefault(), ERPRow.ViewRefKey) as int?;

			if (entities.Any(a => EntityCopyHelper.GetValue(a, ERPRow.ViewRefKey) as int? != _viewRef))
			{
				return false;
			}

			return true;
		}

		public void OpenLink(params ERPViewEntity[] entities)
		{
			if (null == entities || !entities.Any())
				return;

			try
			{
				int? _viewRef = EntityCopyHelper.GetValue(entities.FirstOrDefault(), ERPRow.ViewRefKey) as int?;
				// Entities whose EntityRefKey is not an int are dropped from the id list.
				int[] _viewEntities = entities.Select(a => EntityCopyHelper.GetValue(a, ERPRow.EntityRefKey) as Int32?).Where(a => a.HasValue).Select(a => a.Value).ToArray();
				// When the first entity has no view reference, nothing is opened and no message is
				// shown.
				if (_viewRef.HasValue)
				{
					LinkHelper.ExecuteLinkData(Addon, _viewRef.Value, _viewEntities, null, null, HelperService);
				}
			}
			catch (Exception e)
			{

				Logging.WriteException(e);
				HelperService.ShowMessage(tr._("Cannot open the selected entities.\nReason: {0}", e.Unwrap().Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
			}
		}
		/// <summary>
		/// contentPath[0] must parse as an entity id and contentPath[1] is an optional action name.
		/// A non-numeric first element is ignored.
		/// </summary>
		public void Goto(string[] contentPath)
		{
			if(null != contentPath && contentPath.Any() && Int32.TryParse(contentPath[0], out int entityId))
			{
				SelectByKey(ERPRow.EntityRefKey, true, entityId);
				// The edit dialog is opened only when no edit is in progress.
				if (contentPath.Length > 1 && !InEdit)
				{
					var actionName = contentPath[1];
					OpenEditDialog(entityId, actionName);
				}
			}
		}

		private void OpenEditDialog(int entityId, string actionName, bool retry = true)
		{
			// The continuation runs after the asynchronous selection finishes and uses the first
			// selected object as the entity.
			SelectByKeyAsync(ERPRow.EntityRefKey, true, entityId).ContinueWith(new Action<Task<object[]>>((t) => {
				if(null != t.Result && t.Result.Length > 0)
				{
					ERPViewEntity _entity = t.Result[0] as ERPViewEntity;
					if(null != _entity)
					{
						// The action is matched by name; if no action matches, nothing happens.
						ERPViewAction _action = ViewActions.ViewActions.FirstOrDefault(a => a.ActionName == actionName);
						if(null != _action)
						{
							ExecuteAction(_action.ActionName, true, null, new ERPViewEntity[] { _entity });
						}
					}
				}
			}));
		}
		public void DataSourceLoaded()
		{
			// TrySetResult lets repeated loads call this without throwing; only the first call
			// completes the task.
			DataSourceLoadedTask.TrySetResult(true);
		}

		/// <summary>
		/// SourceId and SourceName come from the unfiltered view actions, not the filtered
		/// ViewActions.
		/// </summary>
		public int SourceId
		{
			get
			{
				return this.UnfilteredViewActions.SourceId;
			}
		}

		public string SourceName
		{
			get
			{
				return this.UnfilteredViewActions.SourceName;
			}
		}

		#endregion

		public override IEnumerable<ContextMenuAction> CopyCellCommands
		{
			get
			{
				if (null == m_copyCellCommands)
				{
					List<ContextMenuAction> _actions = new List<ContextMenuAction>();
					// The list is created on first access and reused afterwards.
					_actions.Add(new CopyContextMenuAction<ERPViewEntity>(tr._("Copy cell"), "this.cell", (entity, field) => EntityCopyHelper.GetCellValue(entity, field, Columns, Addon), this, true));
					m_copyCellCommands = _actions;
				}
				return m_copyCellCommands;
			}
		}

		public override IEnumerable<ContextMenuAction> CopyCommands
		{
			get
			{
				if (null == m_copyCommands)
				{
					List<ContextMenuAction> _actions = new List<ContextMenuAction>();
					// The row is joined with the current culture's list separator, for example ","
					// in en-US and ";" in de-DE. The second entry always uses a tab.
					_actions.Add(new CopyContextMenuAction<ERPViewEntity>(tr._("Copy Row"), "this.row", (entity, field) => EntityCopyHelper.GetRowValue(entity, CultureInfo.CurrentCulture.TextInfo.ListSeparator, Columns, Addon), this, false));
					_actions.Add(new CopyContextMenuAction<ERPViewEntity>(tr._("Copy Row tab separated"), "this.row.tabSeparated", (entity, field) => EntityCopyHelper.GetRowValue(entity, "\t", Columns, Addon), this, false));
					m_copyCommands = _actions;
				}
				return m_copyCommands;
			}
		}

		/// <summary>
		/// A null entities array means the call came from a toolbar button and the current
		/// selection is used. A non-empty array first selects those rows by their __Id.
		/// </summary>
		public void ExecuteAction(string action, bool doSelection, string actionParam, ERPViewEntity[] entities, Func<EntityEditModel,Task,WaitWindowStatus,bool> callback = null)
		{

			// Dashboard views handle only the default row action, through the dashboard edit
			// action; every other action is ignored.
			if (IsDashboardView)
			{
				if(action == ERPMenuController.ROW_AS_DEFAULT_ACTION && CanEditDialog(ViewActionHelper.GetEditDashboardAction(), entities)) { DoEditDialogAsync(ViewActionHelper.GetEditDashboardAction(),entities); return; }
				else return;
			}
			bool fromToolbarBtn = false;
			if (entities == null)
			{
				fromToolbarBtn = true;
				entities = this.SelectedEntities.ToArray();
			}
			else if (entities.Length > 0)
			{
				SelectByKey(ERPRow.EntityRefKey, true, entities.Select(a => (object)a.__Id).ToArray());
			}
			if(action == ERPMenuController.ROW_AS_DEFAULT_ACTION)
			{
				// The default entity action is chosen for the first entity. If there is none, the
				// virtual name stays and ActionAvailable decides.
				ERPViewAction _defAction = ViewActionHelper.GetDefaultEntityAction(ViewActions, this.Addon, entities.FirstOrDefault(), IsDashboardView);
				if(null != _defAction)
				{
					action = _defAction.ActionName;
				}
			}
			if (!ActionAvailable(this.m_view, action, actionParam, this.Addon))
			{
				return;
			}

			if(action == ERPMenuController.ROW_AS_SYSMENU_ACTION)
			{
				// This action must be ignored here. It is a virtual action. It exists only to get the System menu entries defined in JSON config for SingleRow context menu.
				return;
			}
			// The action is looked up by name in the filtered ViewActions.
			ERPViewAction _action = ViewActions.ViewActions.FirstOrDefault(a => a.ActionName == action);
			if (_action.ActionType == ERPActionType.EDIT || _action.ActionType == ERPActionType.COPY || _action.ActionType == ERPActionType.PREFILTERED_CREATE || _action.ActionType == ERPActionType.PREFILTERED_COPY || _action.ActionType == ERPActionType.CREATE)
			{
				// A CREATE started from the toolbar ignores the selection, so the dialog receives
				// an empty entity array.
				if (fromToolbarBtn && _action.ActionType == ERPActionType.CREATE)
				{
					entities = Array.Empty<ERPViewEntity>();
				}
				// When a branch's Can check fails, control falls through to the later type checks
				// and finally to the "Cannot execute" message.
				if (CanEditDialog(_action, entities))
				{
					DoEditDialog(_action, doSelection, actionParam, callback, entities);
					return;
				}
			}
			if(_action.ActionType == ERPActionType.DELETE)
			{
				if(CanDelete(entities))
				{
					DoDelete(entities);
					return;
				}
			}
			if(_action.ActionType == ERPActionType.DESTROY)
			{
				if (CanDestroy(entities))
				{
					DoDestroy(entities);
					return;
				}
			}
			if (_action.ActionType == ERPActionType.SCAN_IMPORT)
			{
				// Scan import runs only when scan profiles exist and this action is the view's
				// configured scan action.
				if (ViewActionHelper.GetScanProfiles(this.ViewActions) is IEnumerable<ERPScanProfile> scanProfiles && scanProfiles.Any() && _action == ViewActionHelper.GetScanAction(this.ViewActions))
				{
					this.ScanImport(_action); return;
				}

			}
			if (_action.ActionType == ERPActionType.IMPORT_MAIL)
			{
				if (_action == ViewActionHelper.GetMailImportAction(this.ViewActions))
				{
					// Mail import needs both a default create entity ref and a default edit entity
					// ref.
					if (ViewActionHelper.GetDefaultCreateEntityRef(this.ViewActions, this.Addon).HasValue)
					{
						if (ViewActionHelper.GetDefaultEditEntityRef(this.ViewActions, this.Addon).HasValue)
						{
							// The first ';' segment of actionParam, lowercased, is matched against
							// each configuration's Views. For example, "Invoices;x" gives
							// "invoices". The first matching configuration imports and reloads;
							// with no match, control reaches the final message.
							var actionParamParts = actionParam?.Split(';') ?? new[] { string.Empty };
							foreach (var imapConfig in ImapHelper.ImportConfiguration)
							{
								if (imapConfig.Views.Contains(actionParamParts[0].ToLower()))
								{
									imapConfig.Import(this.HelperService, this.Addon, this.View.Info, this.ViewActions.ViewRef, ViewActionHelper.GetDefaultCreateEntityRef(this.ViewActions, this.Addon).Value, ViewActionHelper.GetDefaultEditEntityRef(this.ViewActions, this.Addon).Value);
									ReloadDataSource();
									return;
								}
							}

						}
					}
				}
			}
			if(_action.ActionType == ERPActionType.EXPORT)
			{
				if (null != _action.ExportConfig)
				{
					// Export needs a selection, and exactly one entity unless MultiExport is set.
					if (!entities.Any())
					{
						this.HelperService.ShowMessage(tr._("No elements selected for export. Cannot execute action: {0}", _action.DisplayName));
						return;
					}
					else
					{
						if (!_action.ExportConfig.MultiExport && entities.Length != 1)
						{
							this.HelperService.ShowMessage(tr._("You can selected only one element to execute action: {0}", _action.DisplayName));
							return;
						}

						if(!string.IsNullOrEmpty(_action.ConditionField))
						{
							foreach (ERPViewEntity entity in entities)
							{
								object objValue = EntityCopyHelper.GetValue(entity, _action.ConditionField);
								// A null, non-boolean or false condition value on any entity
								// blocks the whole export.
								if (null == objValue || !(objValue is Boolean) || !((bool) objValue))
								{
									this.HelperService.ShowMessage(tr._("One or more elements does not fullfill the precondition for ececution of the action: {0}", _action.DisplayName));
									return;
								}
							}
						}

						ExportHelper.DoExport(this.HelperService, this.View, _action, entities, this);
						return;
					}
				}

			}
			if(_action.ActionType == ERPActionType.VIEW_EXPORT)
			{
				// View exports are matched by name against the three predefined helper actions.
				if (_action.ActionName == ViewActionHelper.CSV_EXPORT_ACTION.ActionName)
				{
					this.ExportViewData(ViewExportType.CSV, true, false);
					return;
				}
				else if (_action.ActionName == ViewActionHelper.EXCEL_EXPORT_ACTION.ActionName)
				{
					this.ExportViewData(ViewExportType.XLSX, true, false);
					return;
				}
				else if (_action.ActionName == ViewActionHelper.OPEN_IN_EXCEL_ACTION.ActionName)
				{
					this.ExportViewData(ViewExportType.XLSX, false, true);
					return;
				}
			}
			if (_action.ActionType == ERPActionType.PRINT_BARCODES)
			{
				if(CanPrintBarcodes())
				{
					PrintBarcodes(_action);
				}
				// This branch always returns, so a failed CanPrintBarcodes check shows no message.
				return;
			}
			if (_action.ActionType == ERPActionType.DIRECT_SCAN_IMPORT)
			{
				// Only the view's configured direct scan action is accepted; any other falls
				// through.
				if (_action == ViewActionHelper.GetDirectScanAction(this.ViewActions))
				{
					if (CanDirectScan(_action))
					{
						DirectScan(_action); return;
					}
				}

			}

			if (_action.ActionType == ERPActionType.DIRECT_SCAN_IMPORT_EDIT)
			{
				// Same rule for the edit variant: it must be the view's configured direct scan
				// edit action.
				if (_action == ViewActionHelper.GetDirectScanEditAction(this.ViewActions))
				{
					if (CanDirectScan(_action))
					{
						DirectScan(_action); return;
					}
				}
			}
			if (_action.ActionType == ERPActionType.ANALYZE_VIEW)
			{
				// The analyze window opens only if actionParam passes CanShowAnalyzeWindow.
				if (this.CanShowAnalyzeWindow(actionParam))
				{
					ShowAnalyzeWindow(actionParam);
					return;
				}
			}
			// Reached when no branch handled the action or its Can check failed.
			this.HelperService.ShowMessage(tr._("Cannot execute action {0} ({1})", _action.DisplayName, _action.ActionName));
		}
	}
}
