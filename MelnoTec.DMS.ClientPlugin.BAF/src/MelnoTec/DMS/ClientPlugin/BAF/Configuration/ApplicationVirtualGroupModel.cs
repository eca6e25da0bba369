/*
 * View model for one virtual group's member list. It records the members the user adds or removes,
 * and ToGroup packs those edits into a clone marked MODIFIED for saving. Update resets everything
 * to a freshly loaded group. The parent model supplies the cache, the helper service and the edit
 * permission.
 */
using MelnoTec.BAF.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration;

internal class ApplicationVirtualGroupModel : ViewModelBase
{
    /// <summary>
    /// Members that existed before editing and were then removed. They are kept, marked DELETED, so
    /// the save can send them, since they no longer appear in Entities.
    /// </summary>
    private List<ConfVirtualGroupMember> m_toDelete = new();

    public ApplicationVirtualGroupModel(ApplicationVirtualGroupsModel parent, ConfVirtualGroup group)
    {
        Parent = parent;
        Entities = new ObservableCollection<ConfVirtualGroupMember>();
        SelectedEntities = new ObservableCollection<ConfVirtualGroupMember>();

        Update(group);
    }
    public ConfVirtualGroup Group { get => GetValue<ConfVirtualGroup>(); set => SetValue(value); }

    public ApplicationVirtualGroupsModel Parent { get; }

    public bool HasChanges
    {
        get
        {
            if(m_toDelete.Count > 0)
                return true;

            return Entities.Any(a => a.State == MelnoTec.BAF.Connection.ConfChangeState.ADDED);
        }
    }

    public void Update(ConfVirtualGroup group)
    {
        m_toDelete.Clear();
        Group = group;
        Entities = new ObservableCollection<ConfVirtualGroupMember>(group.Members);
    }

    public ConfVirtualGroup? ToGroup()
    {
        var ret = Group.Clone();

        if(HasChanges)
        {
            ret.State = ConfChangeState.MODIFIED;
            // Deleted members come first, then current ones. Each is cloned, so the saved group
            // shares no member objects with this model.
            ret.Members = m_toDelete.Concat(Entities).Select(a => a.Clone()).ToArray();
        }

        return ret;
    }

    public ObservableCollection<ConfVirtualGroupMember> Entities { get => GetValue<ObservableCollection<ConfVirtualGroupMember>>(); set => SetValue(value); }
    public ObservableCollection<ConfVirtualGroupMember> SelectedEntities { get => GetValue<ObservableCollection<ConfVirtualGroupMember>>(); set => SetValue(value); }

    [Command()]
    public void AddEntity()
    {
        var dialog = new MelnoTec.SME.GUI.Views.EntityPickerWindow
        {
            DataContext = new CredObjectPickerModel(Parent.Cache.Addon)
            {
                MultiSelection = true
            },
            Owner = (Parent.HelperService as MelnoTec.Common.WPF.IHelperService)?.CurrentWindow
        };

        if(Parent.HelperService is not null ? Parent.HelperService.HostDialog(dialog) == true : dialog.ShowDialog() == true)
        {
            SelectedEntities.Clear();

            foreach(var selected in ((CredObjectPickerModel)dialog.DataContext).SelectedObjects)
            {
                // A pick that is already in the list is reused and only selected, so it is not
                // added twice.
                var e = Entities.FirstOrDefault(a => a.Object!.Id == selected.Id);
                if(e is null)
                {
                    e = new ConfVirtualGroupMember
                    {
                        State = ConfChangeState.ADDED,
                        Object = (selected as CredentialBase)?.CreateCredential()
                    };
                    // If a pick yields no credential, the method returns at once and any later
                    // picks in the loop are skipped.
                    if(e.Object is null)
                        return;
                    Entities.Add(e);
                }
                SelectedEntities.Add(e);
            }
        }
    }

    public bool CanAddEntity()
    {
        return Parent.IsEditable;
    }

    [Command()]
    public void RemoveEntity()
    {
        // Remembers where the first selected item was, so the selection can move there afterwards.
        // This needs a non-empty selection, which CanRemoveEntity ensures.
        int idx = Entities.IndexOf(SelectedEntities.First());

        foreach(var e in SelectedEntities.ToArray())
        {
            // Members added in this session are simply dropped. Existing ones must be sent back as
            // DELETED.
            if(e.State != ConfChangeState.ADDED)
            {
                e.State = ConfChangeState.DELETED;
                m_toDelete.Add(e);
            }

            Entities.Remove(e);
        }

        SelectedEntities.Clear();

        // Clamps idx to the last remaining item. With 5 members, removing indices 3 and 4 leaves
        // 3, so idx steps from 3 to 2. Removing all members leaves idx at -1, so nothing is
        // selected.
        for(; idx >= Entities.Count; idx--);

        if(idx >= 0)
        {
            SelectedEntities.Add(Entities[idx]);
        }
    }

    public bool CanRemoveEntity()
    {
        return Parent.IsEditable && SelectedEntities.Count > 0;
    }
}
