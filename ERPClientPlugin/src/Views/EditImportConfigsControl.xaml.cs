/*
 * Code-behind for a grid-based user control that hides the drag hint while rows are dragged and,
 * after a drop, flags its data context model as changed.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Xpf.Grid.DragDrop;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
    /// <summary>
    /// Interaction logic for EditImportConfigsControl.xaml
    /// </summary>
    public partial class EditImportConfigsControl : UserControl {
        public EditImportConfigsControl() {
            InitializeComponent();
        }

        private void gridViewControl_DragOver(object sender, GridDragOverEventArgs e) {
            e.ShowDragInfo = false;
        }

        private MgmtEditImportConfigsModel getModel() {
            return DataContext as MgmtEditImportConfigsModel;
        }

        /// <summary>
        /// A drop only marks changes when the DataContext is a MgmtEditImportConfigsModel; with any
        /// other context it is ignored.
        /// </summary>
        private void dropped(object sender, GridDroppedEventArgs e) {
            if(getModel() != null)
                getModel().HasChanges = true;
        }
    }
}
