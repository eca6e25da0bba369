/*
 * Rebuilds column, sort, view configuration and prefilter state whenever a new view is set, tracks
 * the selected entity, and builds the main window toolbar on demand. ViewChanged copies the view's
 * columns into a bindable list and subscribes weakly to its changes, so that OnColumnChanged can
 * re-raise Columns for structural edits. MainWindowToolbarActions creates its action lists once,
 * on the first read after View is set, and adds scheduler navigation entries when scheduler
 * information exists. AddToolbarItem sorts actions into tuples keyed by group name, or by action
 * name and type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using DevExpress.CodeParser;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.ERP.Util;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.Base;
using ICSharpCode.AvalonEdit.Document;
using System.ComponentModel.Design;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class TableViewModel : ERPGridModelBase, IToolbarActionContainer, IExportModel, IPrefilterModelParent
	{
		/// <summary>
		/// called when a new ERPView was set
		/// </summary>
		protected void ViewChanged()
		{
			// The columns are copied into a new list, and the property is then replaced with it.
			var columns = new ObservableBindingList<ERPViewColumn>();
			foreach (var triple in View.Info.ViewColumns)
				columns.Add(triple);
			this.Columns = columns;

			//set the first column as sortcolumn
			if (Columns?.Count() > 0 && !Columns.Any(c => c.SortOrder != SortOrder.None))
				Columns.FirstOrDefault().SortOrder = SortOrder.Ascending;
			
			// The cached field is cleared before the ContextMenuItems notification below.
			m_contextMenuItems = null;

			RaisePropertyChanged(nameof(Columns));
			RaisePropertyChanged(nameof(ContextMenuItems));

			// The subscription is weak, so this handler does not keep the view model alive through
			// the column list.
			WeakEventManager<ObservableBindingList<ERPViewColumn>, ListChangedEventArgs>.AddHandler(Columns, nameof(Columns.ListChanged), OnColumnChanged);

			ViewConfiguration = ViewConverter.CreateViewConfiguration(this.View.Info.Configuration, GridColumns);

			// A null prefilter array and an empty one both leave Prefilters null.
			if (View.Info.Prefilters?.Length > 0)
			{
				// Each of the view's prefilters is mapped through GetPrefilterModel, and the
				// results keep their original order.
				Prefilters = View.Info.Prefilters.Select(e => GetPrefilterModel(e)).ToArray();
			}
			else
			{
				Prefilters = null;
			}
		}

		protected virtual void OnColumnChanged(object sender, ListChangedEventArgs e)
		{
			// ItemChanged, which is an edit inside one column, does not re-raise Columns.
			// Additions, removals and resets do.
			if (e.ListChangedType != ListChangedType.ItemChanged)
			{
				RaisePropertyChanged(nameof(Columns));
			}
		}

		public ObservableBindingList<ERPViewColumn> Columns
		{
			get { return GetValue<ObservableBindingList<ERPViewColumn>>(nameof(Columns)); }
			private set { SetValue(value, nameof(Columns)); }
		}

		public ERPViewEntity SelectedObject
		{
			get { return GetValue<ERPViewEntity>(nameof(SelectedObject)); }
			set { SetValue(value, nameof(SelectedObject)); }
		}

		public override void SelectionChanged(object sel)
		{
			// When the selection is not an ERPViewEntity, SelectedObject becomes null before the
			// base class handles the selection.
			this.SelectedObject = sel as ERPViewEntity;
			base.SelectionChanged(sel);
		}

		public IViewEntityContainer EntityContainer { get; set; }

		public IEnumerable<ERPViewAction> ImportActions
		{
			get
			{
				// The result is computed from UnfilteredViewActions on the first read and is
				// reused after that.
				if (m_importActions == null)
					m_importActions = ViewActionHelper.GetImportActions(UnfilteredViewActions);

				return m_importActions;
			}
		}

		public IEnumerable<IToolbarAction> MainWindowToolbarActions
		{
			get
			{
				// This returns null while View is null. After the lists are built, this getter
				// never rebuilds them.
				if (m_toolbarActionsMainWindow == null && View != null)
				{
					m_toolbarActionsMainWindow = new List<IToolbarAction>();

					this.m_toolbarActions = new List<ToolbarItemModel>();
					this.m_analyseToolbarActions = new List<ToolbarItemModel>();

					// This separator is added before UpdateToolbarActions runs.
					m_toolbarActions.Add(new ToolbarItemModel() { IsSeparator = true });
					UpdateToolbarActions();

					// The scheduler entries are appended only when SchedulerInformation is set at
					// the moment the toolbar is first built.
					if (this.SchedulerInformation != null)
					{
						m_toolbarActions.Add(new ToolbarItemModel() { IsSeparator = true });
						m_toolbarActions.Add(new ToolbarItemModel() { Name = MelnoTec.Common.tr._("MOTTP_Scheduler_Previous", Array.Empty<object>()), IconName = "PreviousParagraphSmall", Command = new DelegateCommand(new Action(this.SchedulerMoveBack)) });
						m_toolbarActions.Add(new ToolbarItemModel() { Name = MelnoTec.Common.tr._("CALE_NEXT_LBL", Array.Empty<object>()), IconName = "NextParagraphSmall", Command = new DelegateCommand(new Action(this.SchedulerMoveFore)) });
						// Each sub-item passes its own fixed index, from 0 to 4, to both
						// SetViewIndex and CanSetViewIndex. This makes each entry's enabled state
						// follow its own view.
						m_toolbarActions.Add(new ToolbarItemModel() { Name = MelnoTec.Common.tr._("DATA_BROWSER_TOLERTANCE_BTN_TOODLTIP", Array.Empty<object>()), IconName = "LogGroupsSmall",
							
							SubItems = new List<ToolbarItemModel> 
							{ 
								new ToolbarItemModel() { Name = MelnoTec.Common.tr._("DATA_BROWSER_DAY_VIEW_BTN_TOOLTIP", Array.Empty<object>()), IconName = "CalendarDaySmall", Command = new DelegateCommand(() => this.SetViewIndex(0), () => this.CanSetViewIndex(0)) }, 
								new ToolbarItemModel() { Name = MelnoTec.Common.tr._("DATA_BROWSER_WORK_WEEK_VIEW_BTN_TOOLTIP", Array.Empty<object>()), IconName = "CalendarDaySmall", Command = new DelegateCommand(() => this.SetViewIndex(1), () => this.CanSetViewIndex(1)) },
								new ToolbarItemModel() { Name = MelnoTec.Common.tr._("FVW_GANNT_LBL2", Array.Empty<object>()), IconName = "CalendarDaySmall", Command = new DelegateCommand(() => this.SetViewIndex(2), () => this.CanSetViewIndex(2)) }, 
								new ToolbarItemModel() { Name = MelnoTec.Common.tr._("FVW_MONTH_LBL", Array.Empty<object>()), IconName = "CalendarDaySmall", Command = new DelegateCommand(() => this.SetViewIndex(3), () => this.CanSetViewIndex(3)) },
								new ToolbarItemModel() { Name = MelnoTec.Common.tr._("FVW_TIMELINE_LBL", Array.Empty<object>()), IconName = "CalendarDaySmall", Command = new DelegateCommand(() => this.SetViewIndex(4), () => this.CanSetViewIndex(4)) }
							}
						});
						m_toolbarActions.Add(new ToolbarItemModel() { Name = MelnoTec.Common.tr._("RESOURCE_NAVIGATOR_TODAY_BTN_TEXT", Array.Empty<object>()), IconName = "DateNavigatorSmall",
							SubItems = new List<ToolbarItemModel>
							{
								new ToolbarItemModel() { Name = MelnoTec.Common.tr._("ENTRYMASK_VIEWSTART_RECORDSETDATE_CONTEXT_TODAY", Array.Empty<object>()), IconName = "LogGroupsSmall", Command = new DelegateCommand(this.GoToToday) },
								new ToolbarItemModel() { Name = MelnoTec.Common.tr._("DataBrowser_Scheduler_Date", Array.Empty<object>()), IconName = "CalendarWorkWeekSmall", Command = new DelegateCommand(this.GoToDate) }
							}
						});
					}
				}
				return m_toolbarActionsMainWindow;
			}
		}

		/// <summary>
		/// prepares toolbar items so the items can be identified
		/// </summary>
		private void AddToolbarItem(List<Tuple<string, ERPActionType, List<ToolbarItemModel>>> actions, ERPViewAction action, ToolbarItemModel model)
		{
			// Grouped actions share one tuple per group name, and models are appended in call
			// order. The tuple keeps the action type of the first action in that group.
			if (!String.IsNullOrEmpty(action.GroupName))
			{
				Tuple<string, ERPActionType, List<ToolbarItemModel>> tup;
				if (actions.Any(t => t.Item1 == action.GroupName))
				{
					tup = actions.First(t => t.Item1 == action.GroupName);
				}
				else
				{
					tup = new Tuple<string, ERPActionType, List<ToolbarItemModel>>(action.GroupName, action.ActionType, new List<ToolbarItemModel>());
					actions.Add(tup);
				}
				tup.Item3.Add(model);
			}
			else
			{
				Tuple<string, ERPActionType, List<ToolbarItemModel>> tup;
				// Ungrouped actions are matched by both name and type. On a match, the tuple is
				// replaced by a new one that reuses the same model list.
				if (actions.Any(t => t.Item1 == action.ActionName && t.Item2 == action.ActionType))
				{
					int index = actions.FindIndex(tt => tt.Item1 == action.ActionName && tt.Item2 == action.ActionType);
					tup = new Tuple<string, ERPActionType, List<ToolbarItemModel>>(action.ActionName, action.ActionType, actions[index].Item3);
					actions[index] = tup;
				}
				else
				{
					tup = new Tuple<string, ERPActionType, List<ToolbarItemModel>>(action.ActionName, action.ActionType, new List<ToolbarItemModel>());
					actions.Add(tup);
				}
				// Inserting at the front puts the latest model first. For example, two calls for
				// the same action name and type give the list [second, first].
				tup.Item3.Insert(0, model);
			}
		}
	}
}
