/*
 * Code-behind for a grid of virtual-group members whose only logic is a custom column sort. Rows
 * are ordered by object type, the template folder is placed ahead of other folders, and remaining
 * ties are broken by name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration {
    /// <summary>
    /// Interaction logic for EditApplicationVirtualGroupsControl.xaml
    /// </summary>
    public partial class EditApplicationVirtualGroupsControl : UserControl {
        public EditApplicationVirtualGroupsControl() {
            InitializeComponent();
        }

        private void MembersGrid_CustomColumnSort(object sender, DevExpress.Xpf.Grid.CustomColumnSortEventArgs e) {
            var s1 = MembersGrid.GetRowByListIndex(e.ListSourceRowIndex1) as ConfVirtualGroupMember;
            var s2 = MembersGrid.GetRowByListIndex(e.ListSourceRowIndex2) as ConfVirtualGroupMember;
            // If either row is not a ConfVirtualGroupMember, the event stays unhandled and the
            // grid's own comparison applies.
            if (s1 != null && s2 != null) {

                // Subtracting s1's type from s2's puts the type with the larger enum value first.
                if (s1.Object.Type != s2.Object.Type) {
                    // sort groups before folders and files
                    e.Result = (int)s2.Object.Type - (int)s1.Object.Type;
                }
                else {
                    
                    if (s1.Object.Type == CredObjectType.Folder) {
                        // Name matching against the template name ignores case.
                        if (string.Equals(s1.Object.Name, VirtualGroups.TEMPLATE_FOLDER_NAME, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(s2.Object.Name, VirtualGroups.TEMPLATE_FOLDER_NAME, StringComparison.OrdinalIgnoreCase)) {
                            // the template folder is always first after the groups
                            if (!string.Equals(s1.Object.Name, s2.Object.Name)) {
                                // Reached when exactly one of the two names matches. The template
                                // row gets -1 when it is s1 and 1 when it is s2, so it always
                                // lands first.
                                e.Result = string.Equals(s1.Object.Name, VirtualGroups.TEMPLATE_FOLDER_NAME, StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                                e.Handled = true;
                                return;
                            }
                        }
                    }

                    // string.CompareTo is culture-sensitive, so names follow the current culture's
                    // order rather than ordinal order.
                    e.Result = s1.Object.Name.CompareTo(s2.Object.Name);
                }
                e.Handled = true;
            }
        }
    }
}
