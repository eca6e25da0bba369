/*
 * Keeps an editable list of scheduled actions for a parent EditMgmtAppModel and exposes create,
 * edit and delete commands for a UI. Each MgmtScheduledAction is wrapped in a
 * MgmtScheduledActionModel. A comma-joined id string records the baseline order, and deleted
 * stored actions are kept aside. HasChanges compares the current state against both. UpdateActions
 * reconciles the list with a fresh source collection, and GetActions returns the current actions
 * followed by the deletions. The commands open the EditScheduledAction dialog through the parent's
 * helper service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class MgmtScheduledActionsModel : ViewModelBase
	{
		private EditMgmtAppModel							m_parent;
		private ObservableBindingList<MgmtScheduledActionModel>	m_collection;
		/// <summary>
		/// Copies of removed actions that had an id, with State set to Delete. They are kept until
		/// GetActions so the deletions are sent along with the remaining actions.
		/// </summary>
		private List<MgmtScheduledAction>			m_toDelete;
		/// <summary>
		/// Baseline id order, for example "3,5,7". An action without an id joins as an empty entry,
		/// so "3,,7" differs from "3,7".
		/// </summary>
		private string										m_order;

		public MgmtScheduledActionsModel(EditMgmtAppModel parent, IEnumerable<MgmtScheduledAction> initial)
		{
			m_parent = parent;
			m_collection = new ObservableBindingList<MgmtScheduledActionModel>();

			m_toDelete = new List<MgmtScheduledAction>();

			foreach (var action in initial)
			{
				m_collection.Add(new MgmtScheduledActionModel(Parent, action));
			}

			// Adding, removing or reordering items changes the joined string, which makes
			// HasChanges true.
			m_order = string.Join(",", initial.Select(a => a.Id));

			// A read-only parent disables create and delete. Edit stays available whenever an item
			// is selected.
			CreateAction = new DelegateCommand(
				PerformCreate, 
				() => !m_parent.IsReadOnly);

			EditAction = new DelegateCommand(
				PerformEdit,
				() => SelectedAction != null);

			DeleteAction = new DelegateCommand(
				PerformDelete,
				() => SelectedAction != null && !m_parent.IsReadOnly);

		}



		public bool HasChanges
		{
			// For example, with no deletions and no item changes, a list moved from "3,5" to "5,3"
			// still reports changes.
			get => m_toDelete.Count > 0 ||
				   m_collection.Any(a => a.HasChanges) ||
				   m_order != string.Join(",", m_collection.Select(a => a.Id));
		}


		public EditMgmtAppModel Parent
		{
			get { return m_parent; }
		}

		public MgmtScheduledActionModel SelectedAction
		{
			get => GetValue<MgmtScheduledActionModel>();
			set => SetValue(value);
		}

		public DelegateCommand CreateAction
		{
			get => GetValue<DelegateCommand>();
			set => SetValue(value);
		}
		
		public DelegateCommand EditAction
		{
			get => GetValue<DelegateCommand>();
			set => SetValue(value);
		}
		
		public DelegateCommand DeleteAction
		{
			get => GetValue<DelegateCommand>();
			set => SetValue(value);
		}

		public bool HasScheduledActions
		{
			get => m_collection.Any();
		}

		public ObservableBindingList<MgmtScheduledActionModel> Collection
		{
			get { return m_collection; }
		}
		

		public void UpdateActions(IEnumerable<MgmtScheduledAction> sourceCollection)
		{
			// The baseline is reset to the incoming order. A null source resets it to an empty
			// string.
			m_order = sourceCollection == null ? string.Empty : string.Join(",", sourceCollection.Select( a => a.Id));

			if (sourceCollection == null)
			{
				// With a null source every item is disposed if it is disposable, and the list is
				// emptied. m_toDelete is left as it is.
				foreach (var disposable in m_collection.OfType<IDisposable>())
				{
					disposable.Dispose();
				}
				m_collection.Clear();
				return;
			}

			// Remove dispose delted actions from the list
			foreach (var action in m_collection.ToArray())
			{
				// Only items with an id that is missing from the source are removed. Unsaved items
				// without an id stay in the list.
				if (action.Id.HasValue && !sourceCollection.Any(a => a.Id == action.Id))
				{
					m_collection.Remove(action);
					if (action is IDisposable disposable)
					{
						disposable.Dispose();
					}
				}
			}

			// Add missing or update existing actions
			foreach (var action in sourceCollection)
			{
				// Skipping ids already in m_toDelete keeps a locally deleted action from coming
				// back through an update.
				if (m_toDelete.Any(a => a.Id == action.Id))
				{
					continue;
				}

				// Items are matched by Id. Unmatched source actions are appended at the end of the
				// list.
				var current = m_collection.FirstOrDefault(a => a.Id == action.Id);
				if (current == null)
				{
					var addon = new MgmtScheduledActionModel(m_parent, action);
					m_collection.Add(addon);
				}
				else
				{
					current.Update(action);
				}
			}

			// A null property name notifies all properties, so HasChanges and HasScheduledActions
			// are re-read.
			RaisePropertyChanged(null);
		}


		public MgmtScheduledAction[] GetActions()
		{
			List<MgmtScheduledAction> actions = new List<MgmtScheduledAction>(m_collection.Select(a => a.GetAction()));
			actions.AddRange(m_toDelete);
			return actions.ToArray();
		}


		private void PerformCreate()
		{
			// A null action gives a new model. It is added only if the dialog returns true; on
			// cancel it is discarded.
			MgmtScheduledActionModel model = new MgmtScheduledActionModel(Parent, null);
			MgmtEditScheduledActionModel editModel = new MgmtEditScheduledActionModel(model);

			EditScheduledAction edit = new EditScheduledAction();
			edit.DataContext = editModel;
			if (Parent.HelperService.HostDialog(edit) == true)
			{
				Collection.Add(model);
				SelectedAction = model;
			}

			RaisePropertyChanged(null);
		}


		private void PerformEdit()
		{
			if (SelectedAction == null)
			{
				return;
			}

			MgmtEditScheduledActionModel editModel = new MgmtEditScheduledActionModel(SelectedAction);

			EditScheduledAction edit = new EditScheduledAction();
			edit.DataContext = editModel;
			// The dialog result is not checked here.
			Parent.HelperService.HostDialog(edit);

			RaisePropertyChanged(null);
		}

		private void PerformDelete()
		{
			if (SelectedAction == null)
			{
				return;
			}

			// Remove the item from collection
			var index = m_collection.IndexOf(SelectedAction);

			// Unsaved actions without an id simply leave the list. Nothing is recorded for them.
			if (SelectedAction.Id.HasValue)
			{
				// Actions with an id are stored on the database, we need to mark them as such
				MgmtScheduledAction todelete = SelectedAction.GetAction();
				todelete.State = MgmtChangeState.Delete;

				m_toDelete.Add(todelete);
			}

			m_collection.Remove(SelectedAction);

			// Try select closest item by index
			// If index is greater that the count of items
			// decrement
			if (index >= m_collection.Count)
			{
				index--;
			}

			// Now check if the item exists and select new item
			if (index >= 0)
			{
				SelectedAction = m_collection[index];
			}
			else
			{
				SelectedAction = null;
			}

			RaisePropertyChanged(null);
		}


	}
}
