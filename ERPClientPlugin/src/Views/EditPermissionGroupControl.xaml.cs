/*
 * Code-behind for a permission group editor that exposes a bindable IsReadOnly flag and
 * custom-sorts the entity name column. Rows are ordered by Type first, the OR detail entry leads
 * within CategoryOR, and the rest sort by name. If either row cannot be resolved as an
 * ERPCredObject, the grid's default comparison stays in place.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
    /// <summary>
    /// Interaction logic for EditPermissionGroupControl.xaml
    /// </summary>
    public partial class EditPermissionGroupControl : UserControl {
        public EditPermissionGroupControl() {
            InitializeComponent();
        }

        #region Dependency Properties

        /// <summary>
        /// Defaults to false when nothing sets or binds it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EditPermissionGroupControl), new PropertyMetadata(false));

        public bool IsReadOnly {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        #endregion

        #region event methods

        void OnEntityGridCustomColumnSorting(object sender, CustomColumnSortEventArgs e) {
            // Other columns keep the grid's built-in sorting because e.Handled stays false.
            if (e.Column != this.colEntityName)
                return;
            // A list source index of -1 is skipped, leaving that pair to default sorting.
            if (e.ListSourceRowIndex1 != -1) {
                var rowModel1 = this.entityGrid.GetRowByListIndex(e.ListSourceRowIndex1) as ERPCredObject;
                if (rowModel1 != null) {
                    if (e.ListSourceRowIndex2 != -1) {
                        var rowModel2 = this.entityGrid.GetRowByListIndex(e.ListSourceRowIndex2) as ERPCredObject;
                        if (rowModel2 != null) {
                            // Subtracting row1's type from row2's puts higher enum values first;
                            // types 2 and 0 give 0 - 2 = -2, so row1 sorts ahead.
                            if (rowModel1.Type != rowModel2.Type) {
                                // *OR*s first
                                e.Result = (int) rowModel2.Type - (int) rowModel1.Type;
                            } else {
                                if (rowModel1.Type == CredObjectType.CategoryOR) {
                                    // *OR* to first!
                                    if (string.Equals(rowModel1.Name, MgmtPermissionGroupModel.OR_STRING_DETAIL, StringComparison.OrdinalIgnoreCase) ||
                                        string.Equals(rowModel2.Name, MgmtPermissionGroupModel.OR_STRING_DETAIL, StringComparison.OrdinalIgnoreCase)) {
                                        // Names that differ only by case both match the OR detail
                                        // ignoring case, so row1 gets -1; identical names fall
                                        // through to the alphabetical compare and return 0.
                                        if(!string.Equals(rowModel1.Name, rowModel2.Name)) {
                                            e.Result = string.Equals(rowModel1.Name, MgmtPermissionGroupModel.OR_STRING_DETAIL, StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                                            e.Handled = true;
                                            return;
                                        }
                                    }
                                }
                                // alphabetically
                                e.Result = rowModel1.Name.CompareTo(rowModel2.Name);
                            }
                            // Handled is set only after both rows resolve, so the grid uses Result
                            // instead of its own comparison.
                            e.Handled = true;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
