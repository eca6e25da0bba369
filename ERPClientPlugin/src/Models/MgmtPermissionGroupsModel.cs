/*
 * Edits the permission groups of one application. The constructor takes the shared cache, wraps
 * the application's groups in a linked list of group models and builds the "add" menu. Update
 * reloads that list from an application. Adding and removing only change the local list, and
 * removals of existing groups are queued. Save sends the queued deletions together with every
 * current group in one application save through the cache, then reloads the view and the tree item
 * from the returned application. Revert reloads from the stored Application, which drops unsaved
 * edits.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	class MgmtPermissionGroupsModel : ViewModelBase
	{
		private AppManagementModel m_appModel;
		private MgmtApplicationItem m_treeItem;
		internal ISMEHelperService HelperService { get => this.GetService<ISMEHelperService>(); }
		public void Detach()
		{
			this.ServiceContainer?.Clear();
		}

		/// <summary>
		/// Holds groups that existed before and were removed, each marked Deleted, until Save sends
		/// them; Update empties it.
		/// </summary>
		private List<MgmtPermissionGroup> m_toDelete = new List<MgmtPermissionGroup>();

		public MgmtPermissionGroupsModel(AppManagementModel parent, MgmtApplication app, MgmtApplicationItem treeItem)
		{
			m_appModel = parent;
			m_treeItem = treeItem;

			ElementCache = parent.ElementCache;
			Groups = new MgmtLinkedPermissionGroupList(this);

			// Must run after Groups is created, because Update calls ChangeCollection on it.
			this.Update(app);

			RemoveGroupCommand = new DelegateCommand(PerformRemoveGroup, CanRemoveGroup);
			AddActionItems = new System.Collections.ObjectModel.ObservableCollection<BarItem>();

			AddActionItems.Add(new BarButtonItem() { Content = tr._("Add empty group"), Command = new DelegateCommand(() => { AddNewGroup(null, false); }) });
			AddActionItems.Add(new BarItemSeparator());


			// Static tables get no entry. Each other table gets a submenu, ordered by display
			// name, offering a column group or a row group bound to that table.
			var tables = ElementCache.GetApplicationTables(app.Id).Where(a => !a.StaticTable).OrderBy(a => a.DisplayName);
			foreach (var table in tables)
			{
				var menuItem = new BarSubItem() { Content = table.DisplayName };
				menuItem.Items.Add(new BarButtonItem() { Content = tr._("Add empty table column group"), Command = new DelegateCommand(() => { AddNewGroup(table, true); }) });
				menuItem.Items.Add(new BarButtonItem() { Content = tr._("Add empty table row group"), Command = new DelegateCommand(() => { AddNewGroup(table, false); }) });
				AddActionItems.Add(menuItem);
			}
		}



		public MgmtApplication Application { get; set; }

		public void Update(MgmtApplication app)
		{
			m_toDelete.Clear();
			Application = app;
			IsEditable = !app.IsReadOnly;
			// Only a still-Added group is found again after reload, and only by name. For example,
			// once a new group "Sales" is saved, the reloaded group named "Sales" becomes
			// selected.
			string selectedName = null;
			if (SelectedGroup != null && SelectedGroup.Group.State == MgmtChangeState.Added)
			{
				selectedName = SelectedGroup.Group.Name;
			}
			Groups.ChangeCollection(Application.PermissionGroups);
			if (!string.IsNullOrWhiteSpace(selectedName))
			{
				var selected = Groups.Collection.FirstOrDefault(a => a.Group.Name == selectedName);
				if (selected != null)
				{
					SelectedGroup = selected;
				}
			}
		}

		public bool ShowAdditionalColumns => false;
		public bool IsEditable { get => GetValue<bool>(); set => SetValue(value); }


		public bool HasChanges
		{
			get
			{

				if (m_toDelete.Count > 0)
				{
					return true;
				}

				// Pending deletions count as changes even when every remaining group is unchanged.
				if (Groups.Collection.Any(a => a.HasChanges))
				{
					return true;
				}

				return false;
			}
		}


		public bool CanSave
		{
			get
			{
				// One group that cannot save blocks saving for all of them, whatever else has
				// changed.
				if (Groups.Collection.Any(a => !a.CanSave)) { return false; }
				return HasChanges;
			}
		}

		public void Revert()
		{
			this.Update(Application);
		}

		public void Save()
		{
			if (!this.HasChanges) { return; }
			try
			{
				// The edits go onto the object returned by Clone, which is marked Modified. Its
				// group array lists the queued deletions first and then each current group
				// converted by ToGroup.
				var application = Application.Clone(ElementCache.Addon.ERPConnection);
				application.State = MgmtChangeState.Modified;
				var groups = new List<MgmtPermissionGroup>(m_toDelete);
				groups.AddRange(Groups.Collection.Select(a => a.ToGroup()));
				application.PermissionGroups = groups.ToArray();

				WaitWindowStatus status = new WaitWindowStatus();
				status.WaitMessage = tr._("Saving Permission Groups");

				var job = Task.Run(async () =>
				{
					// The application returned by the cache replaces the local one, so Update and
					// the tree item below receive the server's result.
					application = await ElementCache.SaveApplication(application, new WaitWindowProgressModel(status, m_appModel.HelperService));
				});

				WaitWindow.Show(status, job, m_appModel.HelperService);

				Update(application);
				m_treeItem.SetApplication(application);

			}
			catch (Exception e)
			{
				// On failure the error is logged and shown. Update is skipped, so the user's edits
				// and queued deletions stay in place.
				Logging.WriteException(e);
				this.HelperService.ShowMessage(tr._("There was a problem when trying to save the changes to the server.\n{0}", e.Message), tr._("Error"), MessageButton.OK, MessageIcon.Error);
			}
		}

		public MgmtPermissionGroupModel SelectedGroup
		{
			get
			{
				return GetValue<MgmtPermissionGroupModel>();
			}
			set
			{
				SetValue(value);
			}
		}
		public MgmtLinkedPermissionGroupList Groups { get => GetValue<MgmtLinkedPermissionGroupList>(); set => SetValue(value); }
		public MgmtCache ElementCache { get => GetValue<MgmtCache>(); set => SetValue(value); }
		public DelegateCommand RemoveGroupCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }
		public DelegateCommand ActiveChangeGroupCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }

		public bool CanRemoveGroup()
		{
			return SelectedGroup != null;
		}

		public void PerformRemoveGroup()
		{
			var toRemove = SelectedGroup;
			// The group at the same position is selected next, or the previous one if the last was
			// removed. For example, removing index 2 of 3 leaves 2 items, so index 1 is chosen.
			// Removing the only group gives -1, and no new selection is made.
			var index = Groups.Collection.IndexOf(toRemove);

			Groups.Collection.Remove(toRemove);
			if (index >= Groups.Collection.Count) { index--; }
			if (index >= 0)
			{
				SelectedGroup = Groups.Collection[index];
			}
			// A group added since the last load is simply dropped. Any other group must be queued
			// so that the server deletes it.
			if (toRemove.Group.State != MgmtChangeState.Added)
			{
				toRemove.Group.State = MgmtChangeState.Deleted;
				m_toDelete.Add(toRemove.Group);
			}

		}

		public System.Collections.ObjectModel.ObservableCollection<BarItem> AddActionItems { get => GetValue<System.Collections.ObjectModel.ObservableCollection<BarItem>>(); set => SetValue(value); }

		private void AddNewGroup(MgmtTable table, bool forColumns)
		{
			var newGroup = new MgmtPermissionGroup();
			newGroup.State = MgmtChangeState.Added;
			// A null table gives a group not bound to a table. Column groups get an empty
			// TableColumns array. Every new group starts with one empty rule and no objects.
			newGroup.TableId = table?.Id;
			if (forColumns) { newGroup.TableColumns = Array.Empty<int>(); }
			newGroup.Rules = new MgmtPermissionRule[] { new MgmtPermissionRule() };
			newGroup.Objects = new ERPCredObject[] { };
			var group = new MgmtPermissionGroupModel(this, newGroup);
			Groups.Collection.Add(group);
			SelectedGroup = group;
		}
	}
}
