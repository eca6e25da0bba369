/*
 * Code-behind for a prefilter tree list that restricts drag and drop to reordering single nodes
 * among siblings. Each drag-over event checks the drop kind, the number of dragged rows, and
 * whether the dragged and target models share a parent.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views.Mgmt
{
    /// <summary>
    /// Logic for EditViewPrefilterControl.xaml
    /// </summary>
    public partial class EditViewPrefilterControl : UserControl
    {
        public EditViewPrefilterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null both for a null node and for a node whose content is not a
        /// MgmtViewPrefilterModel.
        /// </summary>
        MgmtViewPrefilterModel getNode(TreeListNode node)
        {
            if (node != null)
            {
                return node.Content as MgmtViewPrefilterModel;
            }

            return null;
        }

        private void lstFilter_TreeListDragOver(object sender, DevExpress.Xpf.Grid.DragDrop.TreeListDragOverEventArgs e)
        {
            // The drag info tooltip is turned off for every drag-over, whether or not the drop is
            // allowed.
            e.ShowDragInfo = false;

            // Only allow nodes to be reordered within the same parent
            bool preventDrop = true;

            // Dropping onto a row, which would nest the dragged node, is rejected; only inserting
            // before or after a row is considered.
            if (e.DropTargetType == DevExpress.Xpf.Grid.DropTargetType.InsertRowsBefore
                || e.DropTargetType == DevExpress.Xpf.Grid.DropTargetType.InsertRowsAfter)
            {
                if (e.DraggedRows.Count == 1)
                {
                    var node = e.DraggedRows[0] as TreeListNode;

                    if (node != null)
                    {
                        var model = getNode(node);
                        var target = getNode(e.TargetNode);

                        // With no target node, target is null and the comparison is against null,
                        // so a node whose Parent is null passes.
                        if (model.Parent == target?.Parent)
                        {
                            preventDrop = false;
                        }
                    }
                }
            }

            // Marking the event handled keeps the rejection from being overridden further along.
            if (preventDrop)
            {
                e.AllowDrop = false;
                e.Handled = true;
            }
        }

        private void TreeListDragDropManager_StartDrag(object sender, DevExpress.Xpf.Grid.DragDrop.TreeListStartDragEventArgs e)
        {
        }
    }
}
