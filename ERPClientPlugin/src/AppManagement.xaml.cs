/*
 * Code-behind for the application-management window. It creates the AppManagementModel as data
 * context and runs the model's AskForSave whenever the current tree item is about to be left,
 * either by closing or by moving focus. The tree grid's row context menu is extended with items
 * supplied by the row itself. Custom sorting orders nodes by SortIndex before the column's normal
 * comparison. ForceClose sets a flag that lets the Closing handler skip the save question, and
 * Window_Closed detaches and disposes the model.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.RichEdit;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaction logic for AppManagement.xaml
    /// </summary>
    internal partial class AppManagement : ConnectionAppWindow
    {
        AppManagementModel m_ctx;
        bool m_forceClose = false;

        public AppManagement(ConnectionAddon addon, IAppParentWindow pwin) :  base(addon, nameof(AppManagement))
        {
            ParentWindow = pwin;
            // The model is created before InitializeComponent, but DataContext is only assigned
            // afterwards.
            m_ctx = new AppManagementModel(addon, this);
            InitializeComponent();
            DataContext = m_ctx;
        }

        internal AppManagementModel Model => m_ctx;

        private void DXWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // After ForceClose, closing goes ahead without asking about unsaved changes.
                if (m_forceClose) return;

                // Only an explicit false from AskForSave cancels. A null model yields null and
                // lets the window close. Exceptions are logged and not rethrown, so a failing
                // check does not block closing.
                if (m_ctx?.AskForSave(m_ctx.SelectedTreeItem, true) == false)
                {
                    e.Cancel = true;
                }
            }
            catch(Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        public bool CanClose()
        {
            // Unlike the Closing handler, this dereferences m_ctx directly, so it needs the model,
            // which is null once the window has closed.
            return m_ctx.AskForSave(m_ctx?.SelectedTreeItem, true);
        }

        public void ForceClose()
        {
            m_forceClose = true;
            Close();
        }

        public bool CloseForced => m_forceClose;

        private void CloseItem_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            this.Close();
        }

        private void ERPItemTreeView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {

            if (e.MenuType == GridMenuType.RowCell)
            {
                var info = e.MenuInfo as GridCellMenuInfo;
                if(info != null)
                {
                    IContextMenuItem[] items = (info.OriginalRow as ICustomContextMenuControl)?.Items?.ToArray();
                    if (items != null && items.Length > 0)
                    {
                        // This separator is inserted first at index 0. The row items that follow
                        // are inserted at indices 0, 1, 2 and so on, which pushes it behind them.
                        e.Customizations.Add(new DevExpress.Xpf.Bars.InsertBarItemAction()
                        {
                            ItemIndex = 0,
                            Item = new DevExpress.Xpf.Bars.BarItemSeparator()
                        });
                        for (int i = 0; i < items.Length; i++)
                        {
                            // A separator entry becomes a bar separator at the same position i.
                            // Any other entry becomes an icon button carrying the item's name,
                            // command and icon.
                            if (items[i].IsSeparator)
                            {
                                var barSep = new DevExpress.Xpf.Bars.BarItemSeparator();
                                e.Customizations.Add(new DevExpress.Xpf.Bars.InsertBarItemAction()
                                {
                                    ItemIndex = i,
                                    Item = barSep
                                });
                            }
                            else
                            {
                                var menuItem = new IconBarButtonItem();
                                menuItem.Content = items[i].Name;
                                menuItem.Command = items[i].Command;
                                menuItem.IconName = items[i].IconName;
                                if (items[i].Highlight)
                                {
                                    // Highlighted entries use the MenuTextBoldTemplate resource.
                                    // FindResource throws if that resource cannot be found.
                                    menuItem.ContentTemplate = (DataTemplate)FindResource("MenuTextBoldTemplate");
                                }
                                e.Customizations.Add(new DevExpress.Xpf.Bars.InsertBarItemAction()
                                {
                                    ItemIndex = i,
                                    Item = menuItem
                                });
                            }
                        }
                    }
                }
            }
        }

        private void treeView_FocusedRowChanging(object sender, CanceledEventArgs e)
        {
            // The row being left is checked, not the new one. Cancelling keeps focus on the item
            // whose changes were not saved.
            var treeItem = grid.GetRow(e.OldRowHandle) as TreeItemBase;

            if (m_ctx?.AskForSave(treeItem, true) == false)
            {
                e.Cancel = true;
            }
        }

        private void treeView_CustomColumnSort(object sender, TreeListCustomColumnSortEventArgs e)
        {
            TreeItemBase item1 = e.Node1.Content as TreeItemBase;
            TreeItemBase item2 = e.Node2.Content as TreeItemBase;
            if (item1 == null || item2 == null)
                return;

            // Differing SortIndex values decide the order regardless of the column. Equal values
            // leave Handled false, so the grid's default comparison applies. Example: SortIndex 1
            // against 3 gives Result -2, so the first node sorts first.
            if (item1.SortIndex != item2.SortIndex)
            {
                e.Result = item1.SortIndex - item2.SortIndex;
                e.Handled = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Selection and current item are cleared and DataContext detached before the model is
            // disposed, so bindings let go of it first. Afterwards m_ctx is null, which the null
            // checks above allow for.
            treeView.DataControl.SelectedItem = null;
            treeView.DataControl.CurrentItem = null;
            DataContext = null;
            m_ctx?.Dispose();
            m_ctx = null;
        }
    }
}
