/*
 * Two dialog models for the virtual groups of one management application. The list model works on
 * clones of the application's groups and tracks additions, edits and deletions through each
 * group's State. GetGroups returns only the groups that need persisting. The single-group model
 * edits one group in a modal dialog and writes DisplayName, Description and SetOnImport onto that
 * group object only when Save runs, so cancelling leaves the group unchanged.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class MgmtEditVirtualGroupModel : ViewModelBase
    {
        private MgmtVirtualGroup m_group;
        private MgmtEditVirtualGroupsModel m_parent;

        /// <summary>
        /// The group's fields are copied into bindable properties; the group itself is changed only
        /// by Save.
        /// </summary>
        public MgmtEditVirtualGroupModel(MgmtEditVirtualGroupsModel parent, MgmtVirtualGroup group)
        {
            m_parent = parent;
            m_group = group;

            DisplayName = m_group.DisplayName;
            Description = m_group.Description;
            SetOnImport = m_group.SetOnImport;
        }

        public ISMEHelperService HelperService { get { return this.GetService<ISMEHelperService>(); } }            

        public string DisplayName {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public string Description {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public bool SetOnImport {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool CanSetOnImport { get { return true; } }

        [Command]
        public void Save()
        {
            // A group that has never been saved keeps its New state, so it is still inserted
            // rather than updated.
            if (m_group.State != MgmtChangeState.New)
                m_group.State = MgmtChangeState.Updated;

            m_group.DisplayName = this.DisplayName;
            m_group.Description = this.Description;
            m_group.SetOnImport = this.SetOnImport;
            
            // A true DialogResult is what the HostDialog call in AddGroup checks before adding the
            // group to the list.
            HelperService.CurrentWindow.DialogResult = true;
        }

        public bool CanSave()
        {
            // Save stays disabled while none of the three values differs from the group, or while
            // the display name is empty or whitespace only.
            if (m_group.DisplayName == this.DisplayName 
                && m_group.Description == this.Description
                && m_group.SetOnImport == this.SetOnImport)
                return false;

            if (String.IsNullOrWhiteSpace(DisplayName))
                return false;

            return true;
        }

        [Command]
        public void Cancel()
        {
            HelperService.CurrentWindow.DialogResult = false;
        }
    }

    internal class MgmtEditVirtualGroupsModel : ViewModelBase
    {
        private MgmtApplication m_app;
        /// <summary>
        /// Existing groups removed from the list are kept here, marked Delete, so GetGroups can
        /// still report them.
        /// </summary>
        private List<MgmtVirtualGroup> m_toDelete = new List<MgmtVirtualGroup>();

        public MgmtEditVirtualGroupsModel(EditMgmtAppModel parent, MgmtApplication app)
        {
            CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);

            // Parent must be set before Reload, which reaches ElementCache through it.
            Parent = parent;
            Reload(app);
        }

        public EditMgmtAppModel Parent {
            get;set;
        }

        public MgmtCache ElementCache
        {
            get { return Parent.ElementCache; }
        }

        public bool HasChanges
        {
            // Any pending deletion, or any listed group in New or Updated state, counts as a
            // change.
            get { return m_toDelete.Count > 0 || Groups.Any(a => a.State == MgmtChangeState.New || a.State == MgmtChangeState.Updated); }
        }

        public bool IsReadOnly { get { return this.Parent.IsReadOnly; } }

        public MgmtVirtualGroup SelectedGroup
        {
            get { return GetValue<MgmtVirtualGroup>(); }
            set { SetValue(value); }
        }

        public ObservableBindingList<MgmtVirtualGroup> Groups
        {
            get { return GetValue<ObservableBindingList<MgmtVirtualGroup>>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand CopyInternalNameCommand
        {
            get { return GetValue<DelegateCommand>(); }
            set { SetValue(value);}
        }
        public void Reload(MgmtApplication app)
        {
            this.m_app = app;
            this.m_toDelete.Clear();

            // The list holds what Clone returns rather than the application's own group objects;
            // reloading also drops any pending deletions.
            this.Groups = new ObservableBindingList<MgmtVirtualGroup>(app.VirtualGroups.Select(vg => vg.Clone(this.ElementCache.Addon.ERPConnection)).ToList());
        }

        public MgmtVirtualGroup[] GetGroups()
        {
            // Deletions come first, then new and updated groups; unchanged groups are left out.
            return m_toDelete.Concat(Groups.Where(a => a.State == MgmtChangeState.New || a.State == MgmtChangeState.Updated)).ToArray();
        }

        [Command]
        public void AddGroup()
        {
            MgmtVirtualGroup group = new MgmtVirtualGroup { State = MgmtChangeState.New, ApplicationId = m_app.Id };

            MgmtEditVirtualGroupModel model = new MgmtEditVirtualGroupModel(this, group);
            Dialogs.Mgmt.EditVirtualGroup wnd = new Dialogs.Mgmt.EditVirtualGroup();
            wnd.DataContext = model;

            // The new group joins the list only when the dialog reports success; otherwise it is
            // discarded.
            if(Parent.HelperService.HostDialog(wnd) == true)
            {
                Groups.Add(group);
                SelectedGroup = group;
            }
        }

        public bool CanAddGroup()
        {
            return !IsReadOnly;
        }

        [Command]
        public void EditGroup()
        {
            MgmtEditVirtualGroupModel model = new MgmtEditVirtualGroupModel(this, SelectedGroup);
            Dialogs.Mgmt.EditVirtualGroup wnd = new Dialogs.Mgmt.EditVirtualGroup();
            wnd.DataContext = model;

            // The dialog result is not needed, because on Save the edit model has already written
            // the values and State onto SelectedGroup.
            Parent.HelperService.HostDialog(wnd);
        }

        public bool CanEditGroup()
        {
            return SelectedGroup != null && Parent?.IsReadOnly != true;
        }

        [Command]
        public void DeleteGroup()
        {
            MgmtVirtualGroup group = SelectedGroup;
            Groups.Remove(group);
            // A group that was never saved is simply dropped; an existing one is marked Delete and
            // kept for GetGroups.
            if (group.State != MgmtChangeState.New)
            {
                group.State = MgmtChangeState.Delete;
                m_toDelete.Add(group);
            }
        }

        public bool CanDeleteGroup()
        {
            return !this.IsReadOnly && SelectedGroup != null;
        }

        private bool CanCopyInternalName() {
            return !string.IsNullOrEmpty(SelectedGroup?.Name);
        }

        private void DoCopyInternalName() {
            try {
                // Copies the selected group's Name; clipboard exceptions are logged instead of
                // being shown.
                Clipboard.SetText(SelectedGroup?.Name ?? string.Empty);
            }
            catch (Exception ex) {
                Logging.WriteException(ex);
            }
        }
    }
}
