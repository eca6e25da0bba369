/*
 * Code-behind for the virtual groups editor, which orders the member grid rows by type, then puts
 * "self" entities first, then sorts by name. Rows that are not ConfVirtualGroupMember are left to
 * the grid's default sort.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    /// <summary>
    /// Interaction logic for EditApplicationVirtualGroupsControl.xaml
    /// </summary>
    public partial class EditApplicationVirtualGroupsControl : UserControl
    {
        public EditApplicationVirtualGroupsControl()
        {
            InitializeComponent();
        }

        private void entityGrid_CustomColumnSort(object sender, DevExpress.Xpf.Grid.CustomColumnSortEventArgs e)
        {
            ConfVirtualGroupMember item1 = this.entityGrid.GetRowByListIndex(e.ListSourceRowIndex1) as ConfVirtualGroupMember;
            ConfVirtualGroupMember item2 = this.entityGrid.GetRowByListIndex(e.ListSourceRowIndex2) as ConfVirtualGroupMember;

            if (item1 != null && item2 != null)
            {
                if (item1.Object.Type != item2.Object.Type)
                {
                    // The type with the higher enum value sorts first. If item1 has type 2 and
                    // item2 has type 1, the result is 1 - 2 = -1, so item1 comes first.
                    e.Result = (int)item2.Object.Type - (int)item1.Object.Type;
                }
                else if (item1.Object.Type == CredObjectType.Entity && (string.Equals(item1.Object.Name, "self", StringComparison.OrdinalIgnoreCase) || string.Equals(item2.Object.Name, "self", StringComparison.OrdinalIgnoreCase)))
                {
                    // The names are compared case-sensitively here. Two entities both named "self"
                    // keep the default result, while "Self" and "self" still differ and the first
                    // of the pair wins.
                    if (!string.Equals(item1.Object.Name, item2.Object.Name))
                    {
                        e.Result = string.Equals(item1.Object.Name, "self", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                    }
                }
                else
                {
                    // A culture-sensitive name comparison.
                    e.Result = item1.Object.Name.CompareTo(item2.Object.Name);
                }

                e.Handled = true;
            }
        }
    }
}
