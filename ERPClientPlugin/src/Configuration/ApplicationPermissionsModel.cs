/*
 * Holds the editable permission groups of one application for the configuration view. Update loads
 * a stored permission set into Groups, Save sends pending edits and queued deletions through the
 * cache and reloads what comes back, and Revert reloads the last stored set. Removed groups that
 * already exist in storage are kept in m_toDelete until the next save or reload. The constructor
 * builds the "add" menu from the application's tables. SelectedGroup drives removal and the enable
 * toggle.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Views;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Bars;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using Connection = MelnoTec.ERP.Connection;

internal class ApplicationPermissionsModel : ViewModelBase
{
    /// <summary>
    /// The permission set last loaded. Revert goes back to it, and Save clones it as the base for
    /// the saved set.
    /// </summary>
    private ConfApplicationPermissions m_permissions;
    /// <summary>
    /// Existing groups removed in the UI. They are sent with the Removed state on save and cleared
    /// by every Update.
    /// </summary>
    private List<ConfPermissionGroup> m_toDelete = new List<ConfPermissionGroup>();

    public ApplicationPermissionsModel( ConfCache cache, ConfApplicationPermissions permissions )
    {
        Cache = cache;
        // Groups must exist before Update runs, because Update fills it through ChangeCollection.
        Groups = new LinkedPermissionGroupList(this);
        // Must come before the menu is built, since Application looks up the application by
        // m_permissions.ApplicationId.
        Update( permissions );
        RemoveGroupCommand = new DelegateCommand(PerformRemoveGroup, CanRemoveGroup);
        AddActionItems = new ObservableCollection<BarItem>();
        AddActionItems.Add(new BarButtonItem() { Content = tr._("New Group"), Command = new DelegateCommand(() => { AddNewGroup(null, false); } ) });
        AddActionItems.Add(new BarItemSeparator());
        // Interface and static tables are skipped. Each other table, sorted by display name, gets
        // a submenu whose "Objects" entry creates a table-bound group and whose "Columns" entry
        // also starts an empty column list.
        foreach(var table in Application.Tables.Where(a => !a.IsInterface && !a.StaticTable).OrderBy(a => a.DisplayName))
        {
            BarSubItem Group = new()
            {
                Content = table.DisplayName,
                Items =
                {
                    new BarButtonItem() { Content = tr._("Objects"), Command = new DelegateCommand(() => { AddNewGroup(table, false); } ) },
                    new BarButtonItem() { Content = tr._("Columns"), Command = new DelegateCommand(()=> { AddNewGroup(table, true); } )}
                }
            };
            AddActionItems.Add(Group);
        }
    }

    /// <summary>
    ///     Liefert einen HelperService-Dienst zurück.
    /// </summary>
    internal ISMEHelperService HelperService => GetService<ISMEHelperService>();

    public void Detach()
    {
        ServiceContainer?.Clear();
    }
    /// <summary>
    /// Null when the cache holds no application with the permission set's ApplicationId.
    /// </summary>
    public ConfApplication Application => Cache.Applications.FirstOrDefault(a => a.Id == m_permissions.ApplicationId);

    public void Update( ConfApplicationPermissions permissions)
    {
        m_toDelete.Clear();
        m_permissions = permissions;
        string selectedAppName = null;
        // Only a selected group still in the Added state is reselected after the collection is
        // replaced, matched by name. A blank or unmatched name leaves the selection as it is.
        if(SelectedGroup is not null && SelectedGroup.Group.State == ConfChangeState.Added)
        {
            selectedAppName = SelectedGroup.Group.Name;
        }
        Groups.ChangeCollection(m_permissions.PermissionGroups);
        
        if(!string.IsNullOrWhiteSpace(selectedAppName))
        {
            var sel = Groups.Collection.FirstOrDefault(a => a.Group.Name == selectedAppName);
            if (sel is not null)
            {
                SelectedGroup = sel;
            }
        }
    }


    public bool ShowAdditionalColumns => true;
    
    public bool IsEditable
    {
        get => GetValue<bool>();
        set => SetValue(value);
    }

    public bool HasChanges 
    { 
        get
        {
            // Pending deletions count as changes even when no remaining group reports any.
            if (m_toDelete.Count > 0)
            {
                return true;
            }
            if(Groups.Collection.Any(a => a.HasChanges))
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
            // A single group that cannot be saved blocks saving. Otherwise saving is allowed
            // exactly when there are changes.
            if (Groups.Collection.Any(a => !a.CanSave))
            {
                return false;
            }
            return HasChanges;
        }
    }
    public void Revert()
    {
        Update(m_permissions);
    }
    public void Save()
    {
        if(!HasChanges)
        {
            return;
        }
        // The user can cancel the whole save by declining to drop unknown accounts.
        if (!RemoveUnknownUsers())
        {
            return;
        }
        var perm = m_permissions.Clone(Cache.Addon.ERPConnection);
        // The root item is cleared on the copy that gets sent; the loaded set keeps its own.
        perm.RootItem = null;


        // Queued deletions go first, followed by a fresh copy of every remaining group.
        List<ConfPermissionGroup> groups = new List<ConfPermissionGroup>(m_toDelete);
        foreach(var item in Groups.Collection)
        {
            var group = item.ToGroup();
            // A group whose only members are unknown accounts is removed entirely. A group with
            // no members at all is kept.
            if(group.Objects.Any() && group.Objects.All(a => a.Type == Connection.CredObjectType.LoginRoot))
            {
                group.State = ConfChangeState.Removed;
            }
            else if(group.Objects.Any(a => a.Type == Connection.CredObjectType.LoginRoot))
            {
                // Mixed groups lose only their unknown accounts and are saved with the remaining
                // members.
                group.Objects = group.Objects.Where(a => a.Type != Connection.CredObjectType.LoginRoot).ToArray();
                item.Group.State = ConfChangeState.Modified;
            }

            groups.Add(group);
        }
        perm.PermissionGroups = groups.ToArray();
        perm = Cache.SavePermissions(perm);

        // Reloads from the set the cache returns, which also clears m_toDelete.
        Update( perm );
    }

    private Boolean RemoveUnknownUsers()
    {
        // Groups whose entities include unknown accounts. The question is asked only when at least
        // one such group exists.
        var users = Groups.Collection.Where(a => a.Entities.Any(a => a.Type == Connection.CredObjectType.LoginRoot)).ToArray();
        if (users.Length > 0)
        {
            if (HelperService.Show(tr._("Remove unknown User accounts from selection?"), tr._("Question"), 
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    ///     Liefert das ausgewählte Rollenelement zurück oder legt dieses fest.
    /// </summary>
    public ApplicationPermissionGroupModel SelectedGroup
    {
        get => GetValue<ApplicationPermissionGroupModel>();
        set => SetValue(value);
    }

    /// <summary>
    ///     Die zur Anwendung gehörenden Rollen.
    /// </summary>
    public LinkedPermissionGroupList Groups
    {
        get => GetValue<LinkedPermissionGroupList>();
        set => SetValue(value);
    }

    public ConfCache Cache 
    { 
        get => GetValue<ConfCache>();
        set => SetValue(value);
    }

    /// <summary>
    ///     Liefert ein DelegateCommand-Objekt zurück, mit dem die ausgewählte Rolle entfernt wird oder legt dieses fest.
    /// </summary>
    public DelegateCommand RemoveGroupCommand
    {
        get => GetValue<DelegateCommand>();
        set => SetValue(value);
    }

    public Boolean CanRemoveGroup()
    {
        // False when nothing is selected or the selected group is read-only.
        return SelectedGroup?.IsReadOnly == false;
    }

    public void PerformRemoveGroup()
    {
        var current = SelectedGroup;
        var index = Groups.Collection.IndexOf(current);
        Groups.Collection.Remove(current);
        // Keeps the selection at the same position, or moves it to the new last item. For example,
        // removing the third of three groups selects the second. When the list becomes empty,
        // nothing new is selected.
        if (index >= Groups.Collection.Count)
        {
            index--;
        }
        if (index >= 0)
        {
            SelectedGroup = Groups.Collection[index];
        }
        // A group added since the last load is simply dropped, since storage has nothing to delete
        // for it.
        if (current.Group.State != ConfChangeState.Added)
        {
            current.Group.State = ConfChangeState.Removed;
            m_toDelete.Add(current.Group);
        }
    }

    public ObservableCollection<BarItem> AddActionItems
    {
        get => GetValue<ObservableCollection<BarItem>>();
        set => SetValue(value);
    }

    private void AddNewGroup(ConfTable table, bool forColumns)
    {
        var group = new ConfPermissionGroup();
        group.State = ConfChangeState.Added;
        group.Table = table;
        if(forColumns)
        {
            // Only column groups get an empty column array. Object groups leave TableColumns
            // unset.
            group.TableColumns = new ConfTableColumn[0];
        }
        // A new group starts with one default rule and no members.
        group.Rules = new ConfPermissionRule[] { new ConfPermissionRule() };
        group.Objects = new ERPCredObject[0];

        var model = new ApplicationPermissionGroupModel(this, group);
        Groups.Collection.Add(model);
        SelectedGroup = model;
    }

    [Command]
    public void ActiveChangeGroup()
    {
        SelectedGroup.Enabled = !SelectedGroup.Enabled;
    }

    public Boolean CanActiveChangeGroup()
    {
        // The enable toggle is offered only for a selected group that applies to virtual groups.
        return SelectedGroup is not null && SelectedGroup.ForVirtualGroups;
    }
}
