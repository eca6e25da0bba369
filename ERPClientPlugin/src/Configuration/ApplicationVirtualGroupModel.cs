/*
 * Edits the member list of one virtual group. Update loads the stored members into Entities.
 * AddEntity adds picked credential objects with the Added state, and RemoveEntity either drops new
 * members or marks stored ones Removed and keeps them in m_toDelete. ToGroup turns this state into
 * a copy of the group for saving, and edit commands are enabled only while the parent model is
 * editable.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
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

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class ApplicationVirtualGroupModel : ViewModelBase
    {
        /// <summary>
        /// Stored members removed in the UI, still needed so the save can report them as Removed.
        /// </summary>
        private List<ConfVirtualGroupMember> m_toDelete = new List<ConfVirtualGroupMember>();

        public ApplicationVirtualGroupModel(ApplicationVirtualGroupsModel parent, ConfVirtualGroup group)
        {
            Parent = parent;
            Entities = new ObservableCollection<ConfVirtualGroupMember>();
            SelectedEntities = new ObservableCollection<ConfVirtualGroupMember>();
            Update(group);
        }

        public ConfVirtualGroup Group
        {
            get => GetValue<ConfVirtualGroup>();
            set => SetValue(value);
        }
        public ApplicationVirtualGroupsModel Parent { get; }

        public bool HasChanges
        {
            get
            {
                if(m_toDelete.Count > 0)
                {
                    return true;
                }
                // Only additions and removals count as changes; members are not edited in place
                // here.
                return Entities.Any(a => a.State == ConfChangeState.Added);
            }
        }

        public void Update(ConfVirtualGroup group)
        {
            m_toDelete.Clear();
            Group = group;
            // Replaces the member collection wholesale rather than clearing it. SelectedEntities
            // is left unchanged.
            Entities = new ObservableCollection<ConfVirtualGroupMember>(group.Members);
        }

        public ConfVirtualGroup ToGroup()
        {
            // When nothing changed, the clone is returned without replacing its members.
            var group = Group.Clone(Parent.Cache.Addon.ERPConnection);
            if(HasChanges) {
                group.State = ConfChangeState.Modified;
                // Removed members come first, then current ones. Each keeps its own state, so
                // Added, Removed and untouched members can be told apart in the saved group.
                group.Members = m_toDelete.Concat(Entities).Select(m => m.Clone(Parent.Cache.Addon.ERPConnection)).ToArray();
            }
            return group;
        }

        public ObservableCollection<ConfVirtualGroupMember> Entities
        {
            get => GetValue<ObservableCollection<ConfVirtualGroupMember>>();
            set => SetValue(value);
        }
        public ObservableCollection<ConfVirtualGroupMember> SelectedEntities
        {
            get => GetValue<ObservableCollection<ConfVirtualGroupMember>>();
            set => SetValue(value);
        }

        [Command]
        public void AddEntity()
        {
            var window = new EntityPickerWindow();
            var model = new EntityPickerModelEx(Parent.Cache.Addon);
            model.MultiSelection = true;
            window.DataContext = model;
            window.Owner = ((IHelperService)Parent.HelperService)?.CurrentWindow;
            bool? result;
            // Hosts the picker through the helper service when one is available, otherwise shows
            // it as a plain modal window.
            if (Parent.HelperService is not null)
            {
                result = Parent.HelperService.HostDialog(window);
            }
            else
            {
                result = window.ShowDialog();
            }

            if(result == true)
            {
                // After a confirmed pick, the selection becomes exactly the picked objects.
                SelectedEntities.Clear();
                foreach(var item in model.SelectedObjects)
                {
                    // Objects that are already members are reused by id instead of being added
                    // twice.
                    var ent = Entities.FirstOrDefault(a => a.Object.Id == item.Id);
                    if(ent is null)
                    {
                        ent = new ConfVirtualGroupMember();
                        ent.State = ConfChangeState.Added;
                        ent.Object = (item as CredentialObjectWrapperBase)?.GetObject();
                        if (ent.Object is null)
                        {
                            // Stops at the first pick that yields no credential object. Items
                            // handled before it stay added and selected.
                            return;
                        }
                        Entities.Add(ent);
                    }
                    SelectedEntities.Add(ent);
                }
            }
        }

        public bool CanAddEntity()
        {
            return Parent.IsEditable;
        }

        [Command]
        public void RemoveEntity()
        {

            // Assumes a non-empty selection, which CanRemoveEntity ensures.
            var pos = Entities.IndexOf(SelectedEntities.First());
            foreach (var item in SelectedEntities.ToArray())
            {
                if(item.State != ConfChangeState.Added)
                {
                    item.State = ConfChangeState.Removed;
                    m_toDelete.Add(item);
                }
                Entities.Remove(item);
            }
            SelectedEntities.Clear();

            // Moves the position back to the last remaining member. For example, with five members
            // and the last two removed, pos 3 becomes 2. An empty list leaves pos at -1, so
            // nothing is selected.
            while(pos >= Entities.Count)
            {
                pos--;
            }
            if (pos >= 0)
            {
                SelectedEntities.Add(Entities[pos]);
            }
        }

        public bool CanRemoveEntity()
        {
            return Parent.IsEditable && SelectedEntities.Count > 0;
        }
    }
}
