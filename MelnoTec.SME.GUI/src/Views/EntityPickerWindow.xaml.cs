/*
 * Code-behind for a modal picker that lists credential objects in a result grid and returns
 * through DialogResult: true on double-clicking a selected row, false on Cancel. A custom column
 * sort orders credential rows by type, then source, then an everybody-group rule, and only then by
 * the column's text.
 */
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using DevExpress.Xpf.Grid;
using System.Windows;

namespace MelnoTec.SME.GUI.Views
{
    public partial class EntityPickerWindow : Window
    {
        public EntityPickerWindow()
        {
            InitializeComponent();
        }

        private void GridControl_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            ICredentialObject row1 = ResultGrid.GetRowByListIndex(e.ListSourceRowIndex1) as ICredentialObject;
            ICredentialObject row2 = ResultGrid.GetRowByListIndex(e.ListSourceRowIndex2) as ICredentialObject;

            if (row1 != null && row2 != null)
            {
                // Orders by descending numeric Type: if row1 has Type 1 and row2 has Type 2, 2 - 1
                // gives 1, so row1 sorts after row2.
                e.Result = (int)row2.Type - (int)row1.Type;
                if (e.Result == 0)
                    e.Result = (row1.SourceDisplayName ?? string.Empty).CompareTo((row2.SourceDisplayName ?? string.Empty));
                // Among groups with the same source, the everybody group goes first, unless both
                // rows have the same name.
                if (e.Result == 0 && row1.Type == CredentialObjectType.Group)
                {
                    if(row1.IsEverybody || row2.IsEverybody)
                    {
                        if(row1.Name != row2.Name)
                        {
                            e.Result = row1.IsEverybody ? -1 : 1;
                        }
                    }
                }
                if (e.Result == 0)
                    e.Result = (e.Value1?.ToString() ?? string.Empty).CompareTo(e.Value2?.ToString() ?? string.Empty);
                
                // Handled only when both rows are credential objects; any other rows keep the
                // grid's default comparison.
                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SearchBox.Focus();
        }

        private void OnRowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (this.ResultGrid.SelectedItem != null)
            {
                // Setting DialogResult closes a window shown with ShowDialog; a double-click with
                // nothing selected leaves it open.
                this.DialogResult = true;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
