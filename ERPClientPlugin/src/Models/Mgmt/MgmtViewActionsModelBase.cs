/*
 * Holds the editable list of actions for a management view and turns it back into the list of view
 * actions to save. The constructor clones the view and table, and subclasses fill the add-menu
 * items and the action models, then call Init to record the starting order. Remove and edit run
 * through commands on SelectedAction. Removed actions that already existed are kept in
 * m_deletedActions. GetActions orders each group under its top action, then merges in the deleted,
 * ignored and to-be-deleted actions. HasChanges compares the current state with the snapshot taken
 * in Init.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
	internal abstract class MgmtViewActionsModelBase : ViewModelBase
	{
		public MgmtViewActionsModelBase(MgmtEditViewModelBase parent, MgmtView view, MgmtTableWrapperBase table, bool fullMode)
		{
			Parent = parent;
			// The view and table are cloned, so edits made here do not touch the caller's objects
			// until GetActions is read back.
			View = view.Clone(parent.Addon.ERPConnection);
			Table = table.Clone();
			FullMode = fullMode;

			Actions = new ObservableBindingList<MgmtViewActionModelBase>();

			AddActionItems = new ObservableBindingList<DevExpress.Xpf.Bars.BarItem>();

			RemoveCommand = new DevExpress.Mvvm.DelegateCommand(PerformRemove, CanRemove);
			EditCommand = new DevExpress.Mvvm.DelegateCommand(PerformEdit, CanEdit);

			// Built from the original view's action names, so a generated name never reuses a name
			// the view already had, even after that action is removed.
			m_invalidNames = new HashSet<string>(view.Actions.Select(a => a.ActionName));
		}

		/// <summary>
		/// Must be called by the subclass once its own state is ready, because the order snapshot
		/// taken here is what HasChanges compares against.
		/// </summary>
		protected void Init()
		{
			FillAddActions();
			FillActions();
			m_actionOrder = string.Join(", ", Actions.Select(a => a.Name));
		}

		public abstract bool IsWholeViewSupported { get; }

		protected abstract void FillAddActions();

		protected abstract void FillActions();
		
		public MgmtEditViewModelBase Parent { get; private set; }

		public MgmtView View { get; private set; }

		public MgmtTableWrapperBase Table { get; private set; }


		public DelegateCommand EditCommand { get; set; } 

		public DelegateCommand RemoveCommand { get; set; }


		
		/// <summary>
		/// Removed actions that had existed before, already marked DELETED by PerformRemove.
		/// </summary>
		protected List<MgmtViewAction> m_deletedActions = new List<MgmtViewAction>();
		protected List<MgmtViewAction> m_ignoredActions = new List<MgmtViewAction>();
		protected List<MgmtViewAction> m_forDeleteActions = new List<MgmtViewAction>();

		private string m_actionOrder;
		private HashSet<string> m_invalidNames = new HashSet<string>();

		/// <summary>
		/// Each top action is followed by the actions whose GroupName equals its ActionName. For
		/// [A, B(group A), C, D(group A)] the result is A, B, D, C. Each deleted entry is appended
		/// unless a same-named action exists, in which case that action is marked EDITED instead.
		/// </summary>
		public IEnumerable<MgmtViewAction> GetActions()
		{
			var allviewactions = new List<MgmtViewAction>(Actions.Select(a => a.GetAction()));
			var actions = new List<MgmtViewAction>();
			MgmtViewAction top = null;
			while (allviewactions.Count > 0)
			{
				if (top != null && allviewactions.Any(a => a.GroupName == top.ActionName))
				{
					var next = allviewactions.First(a => a.GroupName == top.ActionName);
					allviewactions.Remove(next);
					actions.Add(next);
				}
				else
				{
					top = allviewactions.First();
					allviewactions.RemoveAt(0);
					actions.Add(top);
				}
			}
			foreach (var da in m_deletedActions)
			{
				var orga = actions.FirstOrDefault(a => a.ActionName == da.ActionName);
				if (orga != null)
				{
					orga.State = MgmtChangeState.EDITED;
				}
				else
				{
					actions.Add(da);
				}
			}
			if (FullMode)
			{
				foreach (var ignoredAction in m_ignoredActions)
				{
					if (!actions.Any(a => a.ActionName == ignoredAction.ActionName))
					{
						actions.Add(ignoredAction);
					}
				}
				// Entries of m_forDeleteActions are cloned and marked DELETED only when no action
				// of that name is already present.
				foreach (var forDeleteAction in m_forDeleteActions)
				{
					if (!actions.Any(a => a.ActionName == forDeleteAction.ActionName))
					{
						var action = forDeleteAction.Clone(Parent.ElementCache.Addon.ERPConnection);
						action.State = MgmtChangeState.DELETED;
						actions.Add(action);
					}
				}
				// The mail import action is found or created in the result, its DialogId is
				// cleared, and it is forced to EDITED unless it is already CREATED or EDITED.
				if (this.CreateMailImportAction)
				{
					var action = ViewActionHelper.GetOrCreateMailImportAction(actions);
					action.DialogId = null;
					if (action.State == MgmtChangeState.UNCHANGED || action.State == MgmtChangeState.DELETED)
					{
						action.State = MgmtChangeState.EDITED;
					}
				}
			}
			return actions;
		}

		public bool HasChanges
		{
			get
			{
				if (m_deletedActions.Count > 0)
					return true;
				// Reordering alone counts as a change, because the joined names differ from the
				// snapshot taken in Init.
				if (m_actionOrder != string.Join(", ", Actions.Select(a => a.Name)))
					return true;
				return Actions.Any(a => a.HasChanges);
			}
		}

		public bool FullMode { get; private set; }

		public bool CanAddAction
		{
			get { return this.AddActionItems.Count > 0; }
		}

		public ObservableBindingList<DevExpress.Xpf.Bars.BarItem> AddActionItems
		{
			get => GetValue<ObservableBindingList<DevExpress.Xpf.Bars.BarItem>>();
			set => SetValue<ObservableBindingList<DevExpress.Xpf.Bars.BarItem>>(value);
		}

		public ObservableBindingList<MgmtViewActionModelBase> Actions
		{
			get => GetValue<ObservableBindingList<MgmtViewActionModelBase>>();
			set => SetValue<ObservableBindingList<MgmtViewActionModelBase>>(value);
		}

		public MgmtViewActionModelBase SelectedAction
		{
			get => GetValue<MgmtViewActionModelBase>();
			set => SetValue<MgmtViewActionModelBase>(value);
		}

		protected void PerformAddAction(MgmtViewActionModelBase model)
		{
			var dlg = new EditViewDialogAction();
			dlg.DataContext = model;
			if (Parent.HelperService.HostDialog(dlg) == true)
			{
				// In full mode an unnamed action gets a name derived from its display name. The
				// name must differ from the current actions and from the original view's names.
				if (this.FullMode && string.IsNullOrEmpty(model.Name))
				{
					model.SetActionName(DBNameHelper.ConvertName(model.DisplayName, this.Actions.Select(a => a.Name).Concat(m_invalidNames).ToArray()));
				}
				this.Actions.Add(model);
				this.SelectedAction = model;
				base.RaisePropertyChanged(nameof(Actions));
			}
		}

		protected void PerformDirectAddAction(MgmtViewActionModelBase model)
		{
			if (this.FullMode && string.IsNullOrEmpty(model.Name))
			{
				model.SetActionName(DBNameHelper.ConvertName(model.DisplayName, this.Actions.Select(a => a.Name).Concat(m_invalidNames).ToArray()));
			}
			this.Actions.Add(model);
			this.SelectedAction = model;
		}

		/// <summary>
		/// Removal also clears ParentName on actions that pointed to the removed one. Only actions
		/// not in state CREATED are recorded for deletion. A newly added action simply disappears.
		/// </summary>
		private void PerformRemove()
		{
			if (this.SelectedAction == null)
				return;
			var action = this.SelectedAction.GetAction();
			var index = this.Actions.IndexOf(this.SelectedAction);
			this.Actions.RemoveAt(index);
			// After removing the last row the selection moves to the new last row; on an empty
			// list it is cleared.
			if (index >= Actions.Count)
				index--;
			this.SelectedAction = index >= 0 ? this.Actions[index] : null;
			foreach (var a in this.Actions)
			{
				if (a.ParentName == action.ActionName)
					a.ParentName = null;
			}
			if (action.State == MgmtChangeState.CREATED)
				return;
			action.State = MgmtChangeState.DELETED;
			m_deletedActions.Add(action);
		}

		private bool CanRemove()
		{
			return this.SelectedAction != null;
		}

		private void PerformEdit()
		{
			if (this.SelectedAction == null)
				return;
			var dlg = new EditViewDialogAction();
			dlg.DataContext = this.SelectedAction;
			// StartEdit is called before the dialog opens, so the model has its starting point
			// before the user makes changes.
			this.SelectedAction.StartEdit();
			if (Parent.HelperService.HostDialog(dlg) == true)
			{
				this.RaisePropertyChanged(nameof(MgmtViewActionsModelBase.Actions));
			}
		}

		private bool CanEdit()
		{
			// Editing needs a selection, a parent that is not read-only, and an action that allows
			// editing.
			return this.SelectedAction != null && !Parent.IsReadOnly && this.SelectedAction.CanEdit;
		}

		/// <summary>
		/// Subclasses can return false so that GetActions does not add or change the mail import
		/// action.
		/// </summary>
		protected virtual bool CreateMailImportAction => true;
	}
}
