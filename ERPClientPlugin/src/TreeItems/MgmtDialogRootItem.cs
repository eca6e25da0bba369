/*
 * Groups an application's dialogs under one tree node. On the first ChildItems access it builds
 * the children from the element cache, leaving out internal dialogs and sorting by name. They are
 * kept in a linked collection given a matcher on Id, a factory and an updater that calls SetDialog
 * on the matched item. ReloadChildren feeds the current cache contents into that collection and
 * does nothing until the children have been built. The add toolbar entry runs a create flow: ask
 * to save, host the creation dialog, reject duplicate names, save in the background, reload and
 * select the new node.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
    internal class MgmtDialogRootItem : TreeItemBase, IApplicationItem
    {
        private MgmtApplication app;
        private LinkedCollectionsTreeItem<MgmtDialog, MgmtDialogItem> dialogs;
        private AppManagementModel model;
        private MgmtApplicationItem appItem;

        /// <summary>
        /// Creates new root instance
        /// </summary>
        public MgmtDialogRootItem(MgmtApplication app, AppManagementModel model, MgmtApplicationItem parentItem)
            : base(parentItem, app.Id.ToString(), tr._("Dialogs"), app.Id.ToString())
        {
            this.appItem = parentItem;
            this.model = model;
            this.app = app;
            this.IconName = IconNames.TablePackages;
        }

        /// <summary>
        /// After swapping the application, the reload runs at once, so the children then reflect
        /// the new application's dialogs.
        /// </summary>
        public void SetApplication(MgmtApplication app)
        {
            this.app = app;
            this.Reload();
        }

        public void Reload()
        {
            this.ReloadChildren();
        }

        public override int SortIndex
        {
            get
            {
                // Fixed position of this node among its siblings.
                return 30;
            }
        }

        private LinkedCollectionsTreeItem<MgmtDialog, MgmtDialogItem> GetTableItems()
        {
            // The collection is created once; later changes go through ReloadChildren.
            if (dialogs == null)
            {
                dialogs = new LinkedCollectionsTreeItem<MgmtDialog, MgmtDialogItem>(model.ElementCache.GetApplicationDialogs(this.app.Id).Where(a => !a.IsInternal).OrderBy(a => a.Name), ((a, b) =>
                {
                    // Item ids are the dialog Id as a string (set in the MgmtDialogItem
                    // constructor), so the string comparison pairs each dialog with its item.
                    return b.Id == a.Id.ToString();
                }), CreateTableItem, (a, b) => { b.SetDialog(a); });
                // ChildItems is announced so views bind to the newly created collection.
                this.RaisePropertyChanged("ChildItems");
            }
            return dialogs;
        }

        public void ReloadChildren()
        {
            // Before the first ChildItems access there is nothing to refresh, and that first
            // access reads the cache anyway.
            if (dialogs == null) 
                return;

            dialogs.ChangeCollection(model.ElementCache.GetApplicationDialogs(this.app.Id).Where(a => !a.IsInternal).OrderBy(a => a.Name));
            this.RaisePropertyChanged("ChildItems");
        }


        /// <summary>
        /// Create new dialog
        /// </summary>
        private void appCommand()
        { 
            // Same flow as cloning in MgmtDialogItem, but with no preset table and with system
            // fields shown on the new dialog.
            if (this.model.AskForSave(this.model.SelectedTreeItem, false))
            {
                CreateDialog ew = new CreateDialog(this.app.Id, model.ElementCache, null);
                if (this.model.HelperService.HostDialog(ew).GetValueOrDefault())
                {
                    try
                    {
                        // A name already used by a dialog of the chosen table aborts the creation
                        // with an error message.
                        if (ew.Dialog.GetTable(model.ElementCache).Dialogs.Any(d => d.Name == ew.Dialog.Name))
                        {
                            var newDialog = ew.Dialog.GetTable(model.ElementCache).Dialogs.FirstOrDefault();
                            this.model.HelperService.Show(tr._("A dialog with that name already exists in your management app.\r\n\r\nDialog name: {0}", newDialog?.TableName), tr._("Warning"), MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        ew.Dialog.ShowSystemFields = true;
                        MgmtDialog newDlg = null;
                        WaitWindowStatus status = new MelnoTec.Common.WPF.Models.WaitWindowStatus();
                        status.WaitMessage = tr._("Saving dialog");

                        // newDlg is set by the background save, and its Id selects the new node
                        // after the reload.
                        Task task = Task.Run(async () =>
                        {
                            newDlg = await this.model.ElementCache.SaveDialog(ew.Dialog, new WaitWindowProgressModel(status, this.model.HelperService));
                        });
                        WaitWindow.Show(status, task, this.model.HelperService);
                        ReloadChildren();
                        this.model.SelectedTreeItem = ChildItems.OfType<MgmtDialogItem>().FirstOrDefault(x => x.Dialog.Id == newDlg.Id);
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown with their message and logged; the children are not
                        // reloaded in that case.
                        this.model.HelperService.Show(ex.Message, tr._("Creation Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                        Logging.WriteException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns collection
        /// </summary>
        public override ObservableCollection<IDynTreeItem> ChildItems
        {
            get
            {
                return this.GetTableItems().Collection;
            }
        }

        public override ToolbarItemModel AddItem
        {
            // A new entry and command are built on each access; every child dialog item returns
            // this same property.
            get { return new ToolbarItemModel()
            {
                Name = tr._("New Dialog"),
                IconName = IconNames.AddPackage,
                Command = new DelegateCommand(appCommand)
            }; }
        }

        /// <summary>
        /// Passing this root as parent lets each child reload its siblings and share the add entry.
        /// </summary>
        private MgmtDialogItem CreateTableItem(MgmtDialog dialog)
        {
            return new MgmtDialogItem(this, dialog, this.model);
        }
    }
}
