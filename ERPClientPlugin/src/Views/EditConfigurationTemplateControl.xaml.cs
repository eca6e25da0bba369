/*
 * Editor for an AppConfigurationTemplateModel tree that keeps the tree expanded and limits drag
 * and drop to moves the model allows. The current DataContext is tracked in m_template, and a weak
 * ItemsChanged subscription is moved over each time it changes. The drag-start, drag-over and drop
 * handlers consult the read-only flag of the model and its IsRootGroup, CanBeSibling and
 * CanBeChild rules.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
using DevExpress.Data.TreeList;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaktionslogik für EditConfigurationTemplateControl.xaml
    /// </summary>
    public partial class EditConfigurationTemplateControl : UserControl
    {
        /// <summary>
        /// Model whose ItemsChanged event is currently subscribed; the handler must come off the
        /// old instance before switching.
        /// </summary>
        private AppConfigurationTemplateModel m_template;

        public EditConfigurationTemplateControl()
        {
            InitializeComponent();
            // Picks up any DataContext present at construction; later changes arrive through
            // DataContextChanged.
            ModelChanged();

            DataContextChanged += (a, b) => ModelChanged();
        }

        private void ModelChanged()
        {
            if (m_template != null)
            {
                // Weak subscription by event name, so the model does not keep this control alive;
                // removing it from the previous model stops expansions triggered by a model no
                // longer shown.
                WeakEventManager<AppConfigurationTemplateModel, System.EventArgs>.RemoveHandler(m_template,
                    "ItemsChanged", Template_ItemChanged);
            }

            m_template = DataContext as AppConfigurationTemplateModel;
            if (m_template != null)
            {
                WeakEventManager<AppConfigurationTemplateModel, System.EventArgs>.AddHandler(m_template,
                    "ItemsChanged", Template_ItemChanged);
            }
        }

        private void Template_ItemChanged(object sender, System.EventArgs e)
        {
            if (treeItems != null)
            {
                treeItems.ExpandAllNodes();
            }
        }

        private void TreeListDragDropManager_StartDrag(object sender, TreeListStartDragEventArgs e)
        {
            // Root groups, and any item of a read-only template, cannot be dragged.
            e.CanDrag = !m_template.IsReadOnly && !m_template.IsRootGroup(e.Node.Content as ApplicationConfigItem);
        }

        private void TreeListDragDropManager_DragOver(object sender, TreeListDragOverEventArgs e)
        {
            // Every dragged row must be an ApplicationConfigItem accepted by the model, and one
            // refusal clears allowDrop for the whole drag. Example: dragging two items into a node
            // where only one passes CanBeChild disallows the drop.
            e.ShowDragInfo = false;
            bool allowDrop;
            if (e.TargetNode?.Content is ApplicationConfigItem target)
            {
                allowDrop = true;
                switch (e.DropTargetType)
                {
                    case DropTargetType.InsertRowsBefore:
                    case DropTargetType.InsertRowsAfter:
                        foreach (TreeListNode node in e.DraggedRows)
                        {
                            if (node.Content is ApplicationConfigItem item)
                            {
                                allowDrop &= m_template.CanBeSibling(target, item);
                            }
                            else
                            {
                                allowDrop = false;
                            }
                        }

                        break;
                    case DropTargetType.InsertRowsIntoNode:
                    case DropTargetType.InsertRowsIntoGroup:
                        foreach (TreeListNode node in e.DraggedRows)
                        {
                            if (node.Content is ApplicationConfigItem item)
                            {
                                allowDrop &= m_template.CanBeChild(target, item);
                            }
                            else
                            {
                                allowDrop = false;
                            }
                        }

                        break;
                    // Any other drop position is refused, as is a target row without an
                    // ApplicationConfigItem.
                    default:
                        allowDrop = false;
                        break;
                }
            }
            else
            {
                allowDrop = false;
            }

            e.AllowDrop = allowDrop;
            // Marks the event handled so the drag-drop manager uses this decision.
            e.Handled = true;
        }

        private void TreeListDragDropManager_Drop(object sender, TreeListDropEventArgs e)
        {
            if (e.TargetNode != null)
            {
                // Expands the target and its descendants so the dropped rows stay visible.
                e.TargetNode.ExpandAll();
            }
        }
    }
}
