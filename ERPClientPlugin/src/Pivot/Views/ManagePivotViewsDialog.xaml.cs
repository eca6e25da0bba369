/*
 * Code-behind for a window whose layout comes from its XAML; it only adds a grid drag-over
 * handler.
 */
using DevExpress.Xpf.Grid;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views
{
    /// <summary>
    /// Interaction logic for ManagePivotViewsDialog.xaml
    /// </summary>
    public partial class ManagePivotViewsDialog : Window
    {
        public ManagePivotViewsDialog()
        {
            InitializeComponent();
        }

        private void _dragMgrDragOver( object sender,  DevExpress.Xpf.Grid.DragDrop.GridDragOverEventArgs  args)
        {
            // Suppresses the grid's drag info display during drag-over.
            args.ShowDragInfo = false;
        }
    }
}
