/*
 * Code-behind for grids that use DevExpress drag-and-drop managers. The handlers decide row by row
 * whether a drag may start, hide the drag hint while dragging over the table view, and flag
 * dropped export-config rows as changed. The three start-drag handlers share one pattern: they
 * cast the row to their model type, refuse any other row type, and otherwise allow the drag only
 * when that model is not read-only.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid.DragDrop;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
/// <summary>
/// Interaktionslogik für EditTableControl.xaml
/// </summary>
public partial class EditTableControl : UserControl
{
    public EditTableControl()
    {
        InitializeComponent();
    }

    private void gridDragDropManagerTableView_DragOver(object sender, global::DevExpress.Xpf.Grid.DragDrop.GridDragOverEventArgs e)
    {
        // Suppresses the floating drag hint for every drag-over on this view, whatever the target.
        e.ShowDragInfo = false;
    }

    private void gridDragDropManagerTableView_StartDrag(object sender, global::DevExpress.Xpf.Grid.DragDrop.GridStartDragEventArgs e)
    {
        MgmtEditTableColumnModel model = e.Row as global::MelnoTec.DMS.ClientPlugin.ERP.Models.MgmtEditTableColumnModel;
        // A row of another type, or no row, gives null from the as-cast, so the drag is refused
        // instead of dereferencing null.
        if (model == null)
        {
            e.CanDrag = false;
            return;
        }
        e.CanDrag = !model.IsReadOnly;
    }

    private void gridDragDropManagerScanProfiles_StartDrag(object sender, global::DevExpress.Xpf.Grid.DragDrop.GridStartDragEventArgs e)
    {
        MgmtScanProfile profile = e.Row as MgmtScanProfile;
        // Same rule as the table-column handler: scan profiles that are read-only, or rows that
        // are not scan profiles, cannot be dragged.
        if (profile == null)
        {
            e.CanDrag = false;
            return;
        }
        e.CanDrag = !profile.IsReadOnly;
    }

    private void gridDragDropManagerTableView_StartDrag_1(object sender, global::DevExpress.Xpf.Grid.DragDrop.GridStartDragEventArgs e)
    {
        MgmtEditExportConfigModel model = e.Row as global::MelnoTec.DMS.ClientPlugin.ERP.Models.MgmtEditExportConfigModel;
        if (model == null)
        {
            e.CanDrag = false;
            return;
        }
        e.CanDrag = !model.IsReadOnly;
    }

    private void gridDragDropManagerTableView_Dropped_1(object sender, GridDroppedEventArgs e)
    {
        // Each dropped export-config row gets HasChanged set, so the drop counts as a change on
        // that model; dropped rows of other types are left as they are.
        if (e.DraggedRows.Count > 0)
        {
            foreach (var n in e.DraggedRows)
            {
                if (n is MgmtEditExportConfigModel)
                {
                    (n as MgmtEditExportConfigModel).HasChanged = true;
                }
            }
        }
    }

    private void TableView_OpenTable(object sender, MouseButtonEventArgs e)
    {
    }
}
}
