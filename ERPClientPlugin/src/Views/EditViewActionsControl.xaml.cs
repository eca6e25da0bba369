/*
 * Drag-and-drop rules for a tree list of view actions. tv_StartDrag lets only action models start
 * a drag, and only when their grandparent is not read-only. tv_DragOver checks every dragged node
 * against the drop position and target and refuses drops that would nest nodes wrongly. tv_Drop
 * handles a drop on the empty data area by adding the dragged nodes as top-level nodes.
 */
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
/// <summary>
/// Interaktionslogik für EditViewActionsControl.xaml
/// </summary>
public partial class EditViewActionsControl : UserControl
{
    public EditViewActionsControl()
    {
        InitializeComponent();
    }

    private void tv_StartDrag(object sender, global::DevExpress.Xpf.Grid.DragDrop.TreeListStartDragEventArgs e)
    {
        // Both model kinds read the read-only flag from Parent.Parent; any other node content
        // cannot be dragged.
        if (e.Node.Content is MgmtViewActionModelBase)
        {
            MgmtViewActionModelBase actModel = e.Node.Content as MgmtViewActionModelBase;
            e.CanDrag = !actModel.Parent.Parent.IsReadOnly;
        }
        else if (e.Node.Content is MgmtDialogViewActionModelBase)
        {
            MgmtDialogViewActionModelBase actModel = e.Node.Content as MgmtDialogViewActionModelBase;
            e.CanDrag = !actModel.Parent.Parent.IsReadOnly;
        }
        else
        {
            e.CanDrag = false;
        }
    }

    private void tv_DragOver(object sender, global::DevExpress.Xpf.Grid.DragDrop.TreeListDragOverEventArgs e)
    {
        e.ShowDragInfo = false;
        // Checks only ever clear AllowDrop and never set it back, so a single failing node blocks
        // the drop for all dragged nodes.
        foreach (TreeListNode node in e.DraggedRows)
        {
            IViewDialogActionModel draggedModel = node.Content as IViewDialogActionModel;
            IViewDialogActionModel targetModel = e.TargetNode?.Content as IViewDialogActionModel;
            // Content that is not an IViewDialogActionModel ends the check at once with the drop
            // refused and the event handled.
            if (draggedModel == null)
            {
                e.Handled = true;
                e.AllowDrop = false;
                return;
            }

            // Inserting before or after a node that has a parent puts the dragged node at child
            // level. That is allowed only for child actions and never for a node with children of
            // its own, so a node with children stays at top level.
            if (e.DropTargetType == global::DevExpress.Xpf.Grid.DropTargetType.InsertRowsBefore
                || e.DropTargetType == global::DevExpress.Xpf.Grid.DropTargetType.InsertRowsAfter)
            {
                // Nur Kind-Aktionen dürfen neben Kind-Knoten liegen
                if (!draggedModel.IsActionChild && e.TargetNode.ParentNode != null)
                {
                    e.AllowDrop = false;
                }
                if (node.HasChildren && e.TargetNode.ParentNode != null)
                {
                    e.AllowDrop = false;
                }
            }
            else if (e.DropTargetType == global::DevExpress.Xpf.Grid.DropTargetType.InsertRowsIntoNode
                || e.DropTargetType == global::DevExpress.Xpf.Grid.DropTargetType.InsertRowsIntoGroup)
            {
                // Dropping into a node needs an action-parent target and a child-action dragged
                // model. For example, a child dropped onto a parent passes, but a parent dropped
                // onto a parent is refused.
                if (!targetModel.IsActionParent || !draggedModel.IsActionChild)
                {
                    e.AllowDrop = false;
                }
                if (node.HasChildren)
                {
                    e.AllowDrop = false;
                }
            }

            if (!e.AllowDrop)
            {
                e.Handled = true;
            }
        }
    }

    private void tv_Drop(object sender, global::DevExpress.Xpf.Grid.DragDrop.TreeListDropEventArgs e)
    {
        // Only drops on the empty data area are handled here. They append the dragged nodes at top
        // level and mark the event handled. Other drop targets fall through to the grid's default
        // handling.
        if (e.DropTargetType == global::DevExpress.Xpf.Grid.DropTargetType.DataArea)
        {
            foreach (TreeListNode node in e.DraggedRows)
            {
                treeView.Nodes.Add(node);
            }
            e.Handled = true;
        }
    }
}
}
