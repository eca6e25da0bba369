/*
 * Code-behind for a field grid that hides the drag hint and lets only editable interface column
 * rows be dragged.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Xpf.Grid.DragDrop;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
    /// <summary>
    /// Interaction logic for EditInterfaceFieldsControl.xaml
    /// </summary>
    public partial class EditInterfaceFieldsControl : UserControl {
        public EditInterfaceFieldsControl() {
            InitializeComponent();
        }

        #region event methods
        private void gridViewControl_DragOver(object sender, GridDragOverEventArgs e) {
            e.ShowDragInfo = false;
        }

        private void gridViewControl_StartDrag(object sender, GridStartDragEventArgs e) {
            MgmtEditInterfaceColumnModel rowData = e.Row as MgmtEditInterfaceColumnModel;
            // A row that is not a MgmtEditInterfaceColumnModel, including null, can never be
            // dragged; a model row can be dragged only while it is not read-only.
            if (rowData == null) {
                e.CanDrag = false;
            } else {
                e.CanDrag = !rowData.IsReadOnly;
            }
        }

        #endregion
    }
}
