/*
 * Decides whether a configured view action can be offered, and drives the grid's pivot analysis
 * windows and prefilters. UpdateAnalyseViewList rebuilds m_availableAnalyseStateIds and the
 * analyse sub-menu from the shared and user pivot configurations; CanShowAnalyzeWindow checks
 * state ids against that set, and ShowAnalyzeWindow opens a window carrying the grid's current
 * filter and prefilter values. A prefilter change goes from ChildValueChanged to ApplyPrefilters
 * on a worker thread. There the server returns the filtered view actions, each prefilter takes its
 * matching action, and the data source is refreshed. GetPrefilterModel reads the
 * FilteredViewActions stored by that step.
 */
using MelnoTec.Common;
using MelnoTec.Common.Base;
using MelnoTec.Common.Dynamic;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import;
using MelnoTec.DMS.ClientPlugin.ERP.Mail;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.Reporting;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Pdf.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.PropertyGrid;
using DevExpress.Xpf.ReportDesigner;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, IExportModel, IPrefilterModelParent
	{
		/// <summary>
		/// Returns false for a null or empty action name. SCAN_EXPORT is offered only when the
		/// first parameter is "DEFAULT" and scan profiles exist. Any other action must exist on the
		/// view and meet its type's rule; if it does, or its type has no rule, the result is true.
		/// </summary>
		public static bool ActionAvailable(ERPView view, string action, string actionParam, ConnectionAddon addon)
		{
			if (string.IsNullOrEmpty(action))
			{
				return false;
			}
			// The parameter is split on ';', so "DEFAULT;x" gives ["DEFAULT","x"]. A null
			// parameter gives a single empty string, so array[0] can always be read.
			string[] array = actionParam?.Split(new char[]
			{
				';'
			}) ?? new string[]
			{
				string.Empty
			};
			if (action == "SCAN_EXPORT")
			{
				// SCAN_EXPORT with any other first parameter skips this block and ends at the
				// final false.
				if (array[0] == "DEFAULT")
				{
					IEnumerable<ERPScanProfile> scanProfiles = ViewActionHelper.GetScanProfiles(view.Actions);
					return scanProfiles != null && scanProfiles.Any<ERPScanProfile>();
				}
			}
			else
			{
				// Actions are matched by their name, as the callers (menu entries, links, the list
				// screen) name and then look them up; case matters.
				ERPViewAction erpviewAction = view.Actions.ViewActions.FirstOrDefault((ERPViewAction a) => a.ActionName == action);
				if (erpviewAction == null)
				{
					return false;
				}
				// The plain scan action and the direct scan action are both offered only when the
				// view has at least one scan profile.
				if (erpviewAction == ViewActionHelper.GetScanAction(view.Actions))
				{
					IEnumerable<ERPScanProfile> scanProfiles = ViewActionHelper.GetScanProfiles(view.Actions);
					if (scanProfiles == null || !scanProfiles.Any<ERPScanProfile>())
					{
						return false;
					}
					return true;
				}
				else if (erpviewAction == ViewActionHelper.GetDirectScanAction(view.Actions))
				{
					IEnumerable<ERPScanProfile> scanProfiles = ViewActionHelper.GetScanProfiles(view.Actions);
					if (scanProfiles == null || !scanProfiles.Any<ERPScanProfile>())
					{
						return false;
					}
					return true;
				}
				else
				{
					if (erpviewAction.ActionType == ERPActionType.ImportEntities)
					{
						if (erpviewAction == ViewActionHelper.GetMailImportAction(view.Actions))
						{
							// Mail import needs both a default create and a default edit entity
							// reference. It also needs an IMAP import configuration whose view
							// list holds the lowercased first parameter.
							if (ViewActionHelper.GetDefaultCreateEntityRef(view.Actions, addon) == null || ViewActionHelper.GetDefaultEditEntityRef(view.Actions, addon) == null)
							{
								return false;
							}
							foreach (ImapImportConfiguration importConfiguration in ImapHelper.ImportConfiguration)
							{
								if (importConfiguration.Views.Contains(array[0].ToLower()))
								{
									return true;
								}
							}
							return false;
						}
						// A file import is offered only when its ActionParameter is the type of an import
						// configuration that exists on the view.
						string importName = erpviewAction.ActionParameter;
						if (string.IsNullOrEmpty(importName) || !view.ImportConfig.Any((ERPFileImportConfig a) => a.Type == importName))
						{
							return false;
						}
					}
					else if (erpviewAction.ActionType == ERPActionType.RenderReport && erpviewAction.ExportConfig == null)
					{
						return false;
					}
					// An AnalyzePivot action with no parameter is always offered. With a
					// parameter, the whole unsplit string must equal the Id of a view in the pivot
					// configuration.
					if (erpviewAction.ActionType == ERPActionType.AnalyzePivot && !string.IsNullOrEmpty(actionParam))
					{
						PivotConfiguration pivotConfiguration = TypeHelpers.GetPivotConfiguration(view);
						if (pivotConfiguration == null)
						{
							return false;
						}
						List<PivotViewConfiguration> views = pivotConfiguration.Views;
						return views != null && views.Any((PivotViewConfiguration a) => a.Id == actionParam) == true;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// An empty state id means the generic analysis window and is always allowed. Any other id
		/// must have been collected by the last UpdateAnalyseViewList.
		/// </summary>
		private bool CanShowAnalyzeWindow(string stateId)
		{
			return string.IsNullOrEmpty(stateId) || this.m_availableAnalyseStateIds.Contains(stateId);
		}

		private void ShowAnalyzeWindow(string stateId)
		{
			Helper.MelveVo.ShowAppWindow(((IParentWindow)this.HelperService)?.Id, delegate(IAppParentWindow p)
			{
				// The parsed server filter and the grid's own criteria are joined with And, so the
				// pivot sees the same rows as the grid.
				CriteriaOperator filter = null;
				if (!string.IsNullOrEmpty(this.ServerFilter))
				{
					filter = CriteriaOperator.Parse(this.ServerFilter);
				}
				if (!object.ReferenceEquals(this.FilterCriteria, null))
				{
					filter = CriteriaOperator.And(filter, this.FilterCriteria);
				}
				// Stays null when there are no prefilters, so the window gets no prefilter state.
				Dictionary<string, string> prefilterState = null;
				if (this.Prefilters != null && this.Prefilters.Any<PrefilterModel>())
				{
					prefilterState = new Dictionary<string, string>();
					PrefilterModel.GetFilterValues(this.Prefilters, string.Empty, prefilterState);
				}
				// RestoreId keeps each saved state apart; view 42 with state "sales" gives
				// "ERPPivot_42_sales", and no state gives "ERPPivot_42". Only the generic window
				// reloads its last configuration.
				PivotWindowParams pivotWindowParams = new PivotWindowParams
				{
					DisplayName = tr._("@Analyse") + " - " + this.m_displayName,
					IconName = this.m_appIcon,
					RestoreId = "ERPPivot_" + this.View.Id.ToString() + ((!string.IsNullOrEmpty(stateId)) ? ("_" + stateId) : string.Empty),
					RestoreParam = tr._("@Analyse") + " - " + this.m_displayName,
					Filter = filter?.ToString(),
					LoadLastConfig = string.IsNullOrEmpty(stateId),
					SaveConfig = true,
					ShowPrefilter = new bool?(this.ShowPrefilter),
					PrefilterState = prefilterState,
					StateId = stateId
				};
				return PivotViewWindow.CreatePivotViewWindow(this.Addon, this.View.ApplicationId, this.View.Id, pivotWindowParams, p).AppWindow;
			});
		}

		private void UpdateAnalyseViewList()
		{
			List<ToolbarItemModel> list = new List<ToolbarItemModel>();
			// The id set is cleared and refilled before the toolbar check below, so
			// CanShowAnalyzeWindow is current even when there are no analyse toolbar actions.
			this.m_availableAnalyseStateIds.Clear();
			PivotConfiguration pivotConfiguration = TypeHelpers.GetPivotConfiguration(this.m_view);
			// The nullable comparison is false when Views is null, so a configuration without
			// views adds nothing.
			if (pivotConfiguration != null && ((pivotConfiguration.Views != null) ? new int?(pivotConfiguration.Views.Count) : null) > 0)
			{
				foreach (PivotViewConfiguration vc in pivotConfiguration.Views)
				{
					this.m_availableAnalyseStateIds.Add(vc.Id);
					list.Add(new ToolbarItemModel
					{
						Name = vc.Name,
						IconName = IconHelper.App(PackIconApp2019Kind.InstantRuntimeStart),
						IsVisible = true,
						Command = new DelegateCommand(delegate()
						{
							// Each iteration captures its own vc, so each item opens its own
							// state.
							this.ShowAnalyzeWindow(vc.Id);
						}, null, true)
					});
				}
			}
			pivotConfiguration = TypeHelpers.GetPivotUserConfiguration(this.m_view);
			if (pivotConfiguration != null && ((pivotConfiguration.Views != null) ? new int?(pivotConfiguration.Views.Count) : null) > 0)
			{
				// A separator goes between the shared and user views only when both groups have
				// entries.
				if (list.Any<ToolbarItemModel>())
				{
					list.Add(new ToolbarItemModel
					{
						IsSeparator = true
					});
				}
				foreach (PivotViewConfiguration viewConfiguration in pivotConfiguration.Views)
				{
					this.m_availableAnalyseStateIds.Add(viewConfiguration.Id);
					list.Add(new ToolbarItemModel
					{
						Name = viewConfiguration.Name,
						IconName = IconHelper.App(PackIconApp2019Kind.People),
						IsVisible = true,
						Command = new DelegateCommand(delegate()
						{
							this.ShowAnalyzeWindow(viewConfiguration.Id);
						}, null, true)
					});
				}
			}
			List<ToolbarItemModel> analyseToolbarActions = this.m_analyseToolbarActions;
			if (analyseToolbarActions == null)
			{
				return;
			}
			foreach (ToolbarItemModel toolbarItemModel in analyseToolbarActions)
			{
				// With no views the action is a plain toolbar button; otherwise every analyse
				// action gets the same list as its menu.
				if (list.Count == 0)
				{
					toolbarItemModel.Mode = DisplayMode.ToolbarOnly;
					toolbarItemModel.SubItems = null;
				}
				else
				{
					toolbarItemModel.Mode = DisplayMode.ToolbarAndMenu;
					toolbarItemModel.SubItems = list;
				}
			}
		}

		public void ChildValueChanged(PrefilterModel child, Dictionary<string, string> values)
		{
			// The other prefilters add their values to the child's; the dictionary is filled in place and
			// then read on the worker thread.
			PrefilterModel.GetFilterValues(this.Prefilters.Where((PrefilterModel p) => p != child), string.Empty, values);
			base.ShowLoading = true;
			Task.Run(delegate()
			{
				// The server filters the view's actions by all prefilter values; each prefilter and
				// the data source take the result.
				ApplyPrefilters(values);
				Application.Current.Dispatcher.BeginInvoke(new Action(delegate
				{
					this.ShowLoading = false;
				}));
			});
		}

		/// <summary>
		/// Can run on a worker thread when called from ChildValueChanged.
		/// </summary>
		public void ApplyPrefilters(Dictionary<string, string> values)
		{
			// Cleared first, so empty values leave every prefilter without a filtered action and
			// the server is not asked.
			this.FilteredViewActions = null;
			if (values != null && values.Any<KeyValuePair<string, string>>())
			{
				this.FilteredViewActions = this.Addon.ERPConnection.GetFilteredViewActions(this.m_view.Actions.ViewRef, values)?.Item1;
			}
			PrefilterModel[] prefilters = this.Prefilters;
			for (int i = 0; i < prefilters.Length; i++)
			{
				PrefilterModel prefilter = prefilters[i];
				// Prefilters are matched to the server's prefilter actions by Name; a prefilter
				// without a match gets null.
				prefilter.ApplyFilterAction((this.FilteredViewActions != null) ? this.FilteredViewActions.PrefilterActions.FirstOrDefault((ERPViewPrefilterAction a) => a.Name == prefilter.Name) : null);
			}
			// The data source is refreshed only after every prefilter has taken its action.
			this.UpdateDataSource(null);
		}

		/// <summary>
		/// The model gets its unfiltered action and, once a prefilter has been applied, its
		/// filtered action, both matched by Name. UnfilteredViewActions must already be set.
		/// </summary>
		private PrefilterModel GetPrefilterModel(ERPViewPrefilter p)
		{
			return new PrefilterModel(this, p, this.UnfilteredViewActions.PrefilterActions.FirstOrDefault((ERPViewPrefilterAction a) => a.Name == p.Name), (this.FilteredViewActions != null) ? this.FilteredViewActions.PrefilterActions.FirstOrDefault((ERPViewPrefilterAction a) => a.Name == p.Name) : null);
		}
	}
}
