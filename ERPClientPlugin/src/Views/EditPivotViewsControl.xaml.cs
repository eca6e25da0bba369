/*
 * Code-behind for a pivot view list control that loads its XAML layout and hides the drag
 * information hint while grid rows are dragged over it.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Xpf.Grid.DragDrop;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for EditPivotViewsControl.xaml
    /// </summary>
    public partial class EditPivotViewsControl : UserControl
    {
        public EditPivotViewsControl()
        {
            InitializeComponent();
        }

        private void gridViewControl_DragOver(object sender, GridDragOverEventArgs e) {
            e.ShowDragInfo = false;
        }
    }
}
