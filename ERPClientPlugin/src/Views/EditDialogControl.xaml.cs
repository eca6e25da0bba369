using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    internal partial class EditDialogControl : UserControl
    {
        public EditDialogControl()
        {
            // Loads the XAML layout, which binds the drag handlers below to the field and action
            // grids.
            InitializeComponent();
        }

        #region event methods
        private void dlg_DragOver(object sender, DevExpress.Xpf.Grid.DragDrop.GridDragOverEventArgs e) {
            // Suppresses the default drag tooltip so only the drop marker shows while reordering.
            e.ShowDragInfo = false;
        }

        private void dlg_StartDrag(object sender, DevExpress.Xpf.Grid.DragDrop.GridStartDragEventArgs e) {
            MgmtEditDialogFieldModel rowData = e.Row as MgmtEditDialogFieldModel;
            // Rows that are not field models, including a null row, are never draggable.
            if (rowData == null) {
                e.CanDrag = false;
            }
            else {
                // Read-only fields keep their position; only editable fields can be reordered.
                e.CanDrag = !rowData.IsReadOnly;
            }
        }

        private void actionTable_DragOver(object sender, DevExpress.Xpf.Grid.DragDrop.GridDragOverEventArgs e) {
            e.ShowDragInfo = false;
        }

        private void actionTable_StartDrag(object sender, DevExpress.Xpf.Grid.DragDrop.GridStartDragEventArgs e) {
            MgmtDialogActionModel rowData = e.Row as MgmtDialogActionModel;
            if (rowData == null) {
                e.CanDrag = false;
            }
            else {
                // Actions follow the read-only state of the grandparent, so a read-only owner
                // locks all its actions; a null Parent here would throw.
                e.CanDrag = !rowData.Parent.Parent.IsReadOnly;
            }
        }

        private void GridControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            GridControl control = sender as GridControl;
            if (control != null) {
                // The grid has a hfix with 
                // Height="Auto"
                // That's sometimes causing an issue with the pivotgrid when a field is added and the row is placed on the top
                // because we need to scroll down 1px to see the rectangle marker were the new field will be added.
                // That's issue that could be fixed with an event handler in this way, if repeat the operation again, the field will move to the top.
                // And if we make the grid higher, we lost the hfix.
                // Therefore we manage it differently
                try {
                    // Without a selection there is no focused row worth scrolling to, so only the
                    // repaint runs.
                    if (control.SelectedItem != null) {
                        control.View.ScrollIntoView(control.View.FocusedRowHandle);
                    }
                    control.InvalidateVisual();
                }
                catch (Exception ex) {
                    // Layout errors are logged and swallowed so a resize never breaks the dialog.
                    Logging.WriteException(ex);
                }
            }
        }

        #endregion
    }
}
