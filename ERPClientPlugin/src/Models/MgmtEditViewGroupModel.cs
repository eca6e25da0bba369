/*
 * Edits a single view group and its credential rules through bindable copies of the group's
 * fields, with HasChanges comparing those copies against Group. UpdateData fills the copies from a
 * group and is used by the constructor, by revert and after a save. GetViewGroup turns the copies
 * into a Clone of Group marked Modified, and PerformSave sends it to the element cache while a
 * wait window is shown. The value returned by that save is then loaded back and passed to the tree
 * item. A group without a Parent is the root: its name and extended configuration cannot be
 * edited, and it gets a fixed icon.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class MgmtEditViewGroupModel : ViewModelBase
    {
        private readonly MgmtViewItemBase m_treeItem;

        public MgmtEditViewGroupModel(AppManagementModel parent, MgmtViewGroup group, MgmtViewItemBase treeItem)
        {
            m_treeItem = treeItem;
            Parent = parent;
            Group = group;
            CredModel = new CredEditModel(parent.ElementCache.Addon, CredPermissionInfo.ViewGroupInfo(parent.ElementCache.Addon.ERPConnection));
            CredModel.WithInheritance = false;
            CredModel.VirtualGroups = true;
            CredModel.IsEditable = group.IsReadOnly == false;
            // The picker is built only when requested, and it requires group.ApplicationId to have
            // a value and GetMgmtApplications to return at least one application. CredObjects is
            // null when that application has no virtual groups.
            CredModel.CreateEntityPickerModel = () =>
            {
                var application = parent.ElementCache.GetMgmtApplications(group.ApplicationId.Value).First();
                return new EntityPickerModel()
                {
                    CredObjects = application.VirtualGroups?.Select(a => new MgmtVirtualGroupCredentialObjectWrapper(application, a)).ToArray()
                };
            };

            UpdateData(group);

            this.SaveCommand = new DelegateCommand(PerformSave, CanPerformSave);
            RevertCommand = new DelegateCommand(PerformRevert, CanPerformRevert);
            SelectIconCommand = new DelegateCommand<MouseButtonEventArgs>(DoSelectIcon);
        }

        public CredEditModel CredModel { get; private set; }

        public bool IsReadOnly => Group.IsReadOnly;

        public bool AllowCredentials => true;

        public MgmtViewGroup Group { get; private set; }

        private void SetImage()
        {
            // Example: with GroupIconName "x" on a read-only non-root group, IconName becomes
            // "x_Readonly". Without an icon name, the read-only or editable default for virtual
            // tables is used, and a root group always gets its own fixed icon.
            if (!Group.Parent.HasValue)
                IconName = "q_icon_pac";
            else if (!string.IsNullOrEmpty(GroupIconName))
            {
                var useName = GroupIconName;
                if (Group.IsReadOnly)
                    useName = GroupIconName + "_Readonly";

                IconName = useName;
            }
            else if(Group.IsReadOnly)
                IconName = "table_virtual_readonly";
            else
                IconName = "table_virtual_editable";
        }

        public ISMEHelperService HelperService
        {
            // Falls back to the parent's service when none is registered on this view model.
            get { return this.GetService<ISMEHelperService>() ?? Parent.HelperService; }
        }

        public AppManagementModel Parent
        {
            get { return GetValue<AppManagementModel>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand SaveCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand RevertCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand<MouseButtonEventArgs> SelectIconCommand
        {
            get { return GetValue<DelegateCommand<MouseButtonEventArgs>>(); }
            private set { SetValue(value); }
        }

        public bool AllowExtConf
        {
            get { return GetValue<bool>(); }
            private set { SetValue(value); }
        }

        public bool CanEditName
        {
            get { return GetValue<bool>(); }
            private set { SetValue(value); }
        }

        public string DisplayName
        {
            get { return GetValue<string>(); }
            private set { SetValue(value); }
        }

        public string ExtConfiguration
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string AvailableExpression
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string GroupIconName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string IconName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        
        public bool IsHidden
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool HasChanges
        {
            get
            {
                if (Group == null)
                    return false;
                if (CredModel.HasChanges) return true;
                // A root group shows a localized label instead of its stored name, so its
                // DisplayName is left out of the comparison to avoid a permanent change.
                if (Group.Parent.HasValue)
                {
                    if (DisplayName != Group.DisplayName)
                        return true;
                }
                if (IsHidden != Group.IsHidden) return true;
                if (ExtConfiguration != Group.ExtendedConfiguration) return true;
                if (AvailableExpression != Group.AvailableExpression) return true;

                if (GroupIconName != Group.IconName) return true;

                return false;
            }
        }

        private void UpdateData(MgmtViewGroup group)
        {
            Group = group;
            // Only non-root groups expose their stored name and extended configuration for
            // editing.
            if (group.Parent.HasValue)
            {
                AllowExtConf = true;
                CanEditName = true;
                DisplayName = group.DisplayName;
            }
            else
            {
                AllowExtConf = false;
                CanEditName = false;
                DisplayName = Messages.VirtualTableManagerName.L();
            }

            ExtConfiguration = group.ExtendedConfiguration;
            AvailableExpression = group.AvailableExpression;

            IsHidden = Group.IsHidden;
            GroupIconName = Group.IconName;

            SetImage();

            // The final argument true is passed together with the group's rules, which feeds the
            // CredModel.HasChanges check used by HasChanges and GetViewGroup.
            if(group != null)
                CredModel.SetCredRules(group.CredRules, true);
        }

        public MgmtViewGroup GetViewGroup()
        {
            var item = Group.Clone(Parent.ElementCache.Addon.ERPConnection);

            // A root group's clone keeps its stored name, because DisplayName holds only the
            // localized label for it.
            if (Group.Parent.HasValue)
            {
                item.DisplayName = DisplayName;
            }
            item.IsHidden = IsHidden;
            item.IconName = GroupIconName;
            item.ExtendedConfiguration = ExtConfiguration;
            item.AvailableExpression = AvailableExpression;

            if(HasChanges)
                item.State = MgmtChangeState.Modified;
            // Credential rules are copied over only when the credential model changed, so editing
            // only the other fields keeps the clone's existing rules.
            if (CredModel.HasChanges)
            {
                item.State = MgmtChangeState.Modified;
                item.CredRules = CredModel.GetCredRules();
            }
            return item;
        }

        private bool CanPerformSave()
        {
            return HasChanges;
        }

        private bool CanPerformRevert()
        {
            return HasChanges;
        }

        private void PerformRevert()
        {
            UpdateData(Group);
        }

        private void PerformSave()
        {
            try
            {
                // When RemoveUnknownUsers returns false, the save stops before anything is built
                // or sent.
                if (CredModel.RemoveUnknownUsers() == false)
                    return;
                CredModel.WarnIfUnusedCredObject();

                var result = GetViewGroup();

                var waitModel = new WaitWindowStatus();
                waitModel.WaitMessage = "Die Änderungen werden gespeichert...".L();
                // Inside the task, result is reassigned to the group returned by
                // SaveMgmtViewGroup, and the next lines load that value back into this model and
                // into the tree item.
                var task = System.Threading.Tasks.Task.Run(async () => { result = await Parent.ElementCache.SaveMgmtViewGroup(result, new WaitWindowProgressModel(waitModel, HelperService)); });
                WaitWindow.Show(waitModel, task, HelperService);

                UpdateData(result);
                m_treeItem.SetViewGroup(result);

            }
            catch (Exception exc)
            {
                Logging.WriteException(exc);
                Parent.HelperService.ShowMessage("Der Datensatz konnte nicht gespeichert werden.\r\n\r\n{0}".LFormat(exc.Message), Messages.Error.L(), MessageButton.OK, MessageIcon.Error);
            }
        }

        private void DoSelectIcon(MouseButtonEventArgs args)
        {
            if (args == null)
                return;
            // Only a left-button press opens the dialog, and any other mouse event is ignored.
            if (args.ButtonState == MouseButtonState.Pressed && args.ChangedButton == MouseButton.Left)
            {
                var dlg = new IconNameSelection();

                var dc = new IconNameSelectionModel(GroupIconName, dlg, true);
                dc.WithNameEditor = true;
                dc.Name = DisplayName;
                dlg.DataContext = dc;

                if (Parent.HelperService.HostDialog(dlg) == true)
                {
                    // The dialog can also rename the group. For a root group that new name is not
                    // picked up by HasChanges or GetViewGroup.
                    DisplayName = dc.Name;
                    GroupIconName = dc.SelectedIconName;
                    SetImage();
                }
            }
        }
    }
}
