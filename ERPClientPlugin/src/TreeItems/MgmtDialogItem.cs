/*
 * Represents one dialog as a node in the management tree. The node shows the dialog name with its
 * table name and picks an icon from the dialog's own icon and read-only flag. It builds an editing
 * control and its edit model only when EditControl is read. Save, revert, delete and change
 * tracking all go through that edit model, so before a control has been built they do nothing or
 * report false. The control is held weakly: once it has been collected, the next EditControl
 * access refreshes the dialog from the element cache and builds a new model and control. A context
 * menu offers cloning, which saves the copy in a background task, reloads the parent's children
 * and selects the new node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
    /// <summary>
    /// Tree item for a dialog
    /// </summary>
    class MgmtDialogItem : TreeItemBase, ICustomContextMenuControl
    {
        private MgmtDialogRootItem dialogroot;
        private AppManagementModel model;
        private MgmtEditDialogModel dialogModel;
        private DelegateCommand cmd;
        /// <summary>
        /// Held weakly so the view can be garbage collected; a lost target is treated like no
        /// control and triggers a rebuild in EditControl.
        /// </summary>
        private WeakReference<EditDialogControl> editControl;
        private MgmtDialog dlg;

        /// <summary>
        /// Create new dialog item instance
        /// </summary>
        /// <param name="parent">Parent dialog root item</param>
        /// <param name="dlg">Dialog instance</param>
        /// <param name="appModel">Application management model</param>
        public MgmtDialogItem(MgmtDialogRootItem parent, MgmtDialog dlg, AppManagementModel appModel)
           : base(parent, dlg.Id.ToString(), dlg.Name, dlg.Id.ToString())
        {
            this.model = appModel;
            this.dialogroot = parent;
            this.Dialog = dlg;
            SetIconName();
            this.cmd = new DelegateCommand(appCommand);
            // Read-only dialogs are flagged as imported on the tree item.
            this.IsImported = dlg.IsReadOnly;
        }

        /// <summary>
        /// The dialog's own icon name wins, with the read-only suffix appended when the dialog is
        /// read-only; without one, the generic table package icon is used in its read-only or
        /// normal form.
        /// </summary>
        private void SetIconName()
        {
            if (!string.IsNullOrEmpty(this.Dialog.IconName))
            {
                string icon = this.Dialog.IconName;
                if (this.Dialog.IsReadOnly)
                    icon += IconNames.Suffix_ReadOnly;
                this.IconName = icon;
                return;
            }
            if (this.Dialog.IsReadOnly)
                this.IconName = IconNames.TablePackageReadOnly;
            else
                this.IconName = IconNames.TablePackage;
        }

        private DelegateCommand DialogCommand { get { return this.cmd; } }

        public void SetDialog(MgmtDialog dlg)
        {
            // The incoming dialog replaces the current one unless both carry a timestamp and the
            // incoming one is not newer, so an older or equal copy from the cache never overwrites
            // a fresher one. A null dialog is ignored and the current one is kept.
            if (dlg != null && ((this.Dialog == null || !this.Dialog.Timestamp.HasValue) || !dlg.Timestamp.HasValue || (dlg.Timestamp.Value > this.Dialog.Timestamp.Value)))
            {
                this.Dialog = dlg;
                // Both properties are announced because the displayed Name is composed from the
                // dialog's table name as well as the stored name.
                this.RaisePropertiesChanged("Item", "Name");
                base.Name = dlg.Name;
                // An open edit model is reverted and the icon recomputed, since the icon depends
                // on the new dialog's icon name and read-only flag.
                this.Reload();
            }
        }

        public void Reload()
        {
            if (this.dialogModel != null)
                this.dialogModel.PerformRevert();
            this.SetIconName();
        }

        /// <summary>
        /// The display name adds the table name, e.g. name "Orders" with table "ORD" shows as
        /// "Orders (ORD)"; the setter stores only the plain name.
        /// </summary>
        public override string Name
        {
            get
            {
                return String.Format("{0} ({1})", base.Name, this.Dialog.TableName);
            }
            set
            {
                base.Name = value;
            }
        }

        public override System.Windows.Controls.Control EditControl
        {
            get
            {
                try
                {
                    EditDialogControl control;
                    // Rebuild path: the dialog is first refreshed from the cache (SetDialog
                    // ignores null and stale copies), the old control and model are torn down, and
                    // a new model and control pair is built around the current dialog.
                    if (this.editControl == null || !this.editControl.TryGetTarget(out control))
                    {
                        SetDialog(this.model.ElementCache.GetDialogs(this.Dialog.Id).FirstOrDefault());
                        this.DisposeEditControl();
                        this.dialogModel = new MgmtEditDialogModel(this.model.ElementCache, this.model, this.Dialog, this);
                        control = new EditDialogControl();
                        control.DataContext = this.dialogModel;

                        this.editControl = new WeakReference<EditDialogControl>(control);
                    }
                    return control;
                }
                catch (Exception ex)
                {
                    // A failure while building is logged and null is returned instead of
                    // propagating into the view.
                    Logging.WriteException(ex);
                    return null;
                }
            }
        }


        #region ItemBase members overwrite

        /// <summary>
        /// Indicate if pending changes exist
        /// </summary>
        public override bool HasChanged
        {
            // Without an edit model nothing has been edited, so there are no pending changes.
            get { return this.dialogModel?.HasChanges ?? false; }
        }

        public MgmtDialog Dialog
        {
            get { return dlg; }
            private set { dlg = value; }
        }



        /// <summary>
        /// Save changes
        /// </summary>
        public override void DoSave()
        {
            dialogModel?.SaveCommand?.Execute(null);
        }

        public override bool CanSave()
        {
            return dialogModel?.SaveCommand?.CanExecute(null) ?? false;
        }

        /// <summary>
        /// Revert changes
        /// </summary>
        public override void DoRevert()
        {
            this.dialogModel?.RevertCommand?.Execute(null);
        }

        public override bool CanRevert()
        {
            return dialogModel?.RevertCommand?.CanExecute(null) ?? false;
        }

        /// <summary>
        /// Rollback goes through Reload rather than the revert command.
        /// </summary>
        public override void PerformRollback()
        {
            this.Reload();
        }

        public override bool CanDelete()
        {
            // Deleting needs an open edit model, since DoDelete runs through it, and is refused
            // for read-only dialogs.
            return dialogModel != null && !this.Dialog.IsReadOnly;
        }

        /// <summary>
        /// Cancel changes and delete item from any cache.
        /// </summary>
        public override void DoDelete()
        {
            // Only a confirmed deletion reloads the siblings and tears down this item's editor; if
            // DeleteDialog returns false the item is left untouched.
            if (this.dialogModel != null && this.dialogModel.DeleteDialog())
            {
                this.dialogroot.ReloadChildren();
                this.DisposeEditControl();
            }
        }

        /// <summary>
        /// Cleanup all resources.
        /// </summary>
        public override void DisposeEditControl()
        {
            // The DataContext is cleared before the model is disposed so the control stops binding
            // to it; both references are then dropped so the next EditControl access rebuilds.
            EditDialogControl control;
            if (this.editControl != null && this.editControl.TryGetTarget(out control))
                control.DataContext = null;
            if (this.dialogModel != null)
                this.dialogModel.Dispose();

            this.editControl = null;
            this.dialogModel = null;
        }

        #endregion

        #region ICustomContextMenuControl Members

        /// <summary>
        /// A new list is built on each access, with its entry using the one clone command created
        /// in the constructor.
        /// </summary>
        public IEnumerable<IContextMenuItem> Items
        {
            get
            {
                return new List<IContextMenuItem>()
                {
                    new ContextMenuItem()
                    {
                       Name                 = tr._("Clone"),
                       Highlight            = false,
                       IsSeparator          = false,
                       Command              = this.DialogCommand,
                       IconName             = IconNames.CopyPackage
                    },
                };
            }
        }

        #endregion

        /// <summary>
        /// Clone 
        /// </summary>
        private void appCommand()
        {
            // The clone only proceeds when AskForSave on the current selection returns true, and
            // then only if the hosted creation dialog returns true.
            if (this.model.AskForSave(this.model.SelectedTreeItem, false))
            {
                // The creation dialog is seeded with this dialog's application and table, so the
                // clone targets the same table.
                CreateDialog ew = new CreateDialog(this.Dialog.ApplicationId, this.model.ElementCache, this.Dialog.GetTable(this.model.ElementCache));
                if (this.model.HelperService.HostDialog(ew).GetValueOrDefault())
                {
                    try
                    {
                        // A name already used by a dialog of the same table stops the clone with
                        // an error message.
                        if (this.Dialog.GetTable(this.model.ElementCache).Dialogs.Any(x => x.Name == ew.Dialog.Name))
                        {
                            var newDialog = this.Dialog.GetTable(this.model.ElementCache).Dialogs.FirstOrDefault();
                            this.model.HelperService.Show(tr._("A dialog with that name already exists in your management app.\r\n\r\nDialog name: {0}", newDialog?.TableName), tr._("Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        MgmtDialog newClone = ew.Dialog;

                        WaitWindowStatus status = new MelnoTec.Common.WPF.Models.WaitWindowStatus();
                        status.WaitMessage = tr._("Cloning dialog");

                        // Copying the content and saving run off the UI thread; newClone is
                        // replaced by the instance returned from SaveDialog, whose Id later
                        // selects the new node.
                        Task task = Task.Run(async () =>
                        {
                            ERPItemHelper.Clone(this.Dialog, newClone, this.model.ElementCache.Addon.ERPConnection);
                            newClone = await this.model.ElementCache.SaveDialog(newClone, new WaitWindowProgressModel(status, this.model.HelperService));
                        });
                        WaitWindow.Show(status, task, this.model.HelperService);

                        // The siblings are reloaded from the cache so the clone appears, then it
                        // is selected by Id; if no child matches, the selection becomes null.
                        dialogroot.ReloadChildren();
                        this.model.SelectedTreeItem = dialogroot.ChildItems.OfType<MgmtDialogItem>().FirstOrDefault(x => x.Dialog.Id == newClone.Id);
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown with their message and logged; since the reload is
                        // inside the try, the tree is not reloaded in that case.
                        this.model.HelperService.Show(ex.Message, tr._("Cloning Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                        Logging.WriteException(ex);
                    }
                }
            }
        }

        public override ToolbarItemModel AddItem
        {
            // Uses the parent's add entry, so "New Dialog" stays available while a dialog node is
            // selected.
            get { return this.dialogroot.AddItem; }
        }

        public override bool HasError { get { return this.Dialog.HasError; } }
    }
}
