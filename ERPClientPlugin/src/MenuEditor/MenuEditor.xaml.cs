/*
 * Code-behind for the menu editor: a tree list of menu models with a preview area and
 * drag-and-drop reordering. It follows the root model held in DataContext. It listens to the
 * root's ExpandAll event through WeakEventManager, so the model keeps no strong reference to the
 * control. Drag handlers accept only menu item models and ask the target model whether a move is
 * allowed. On drop, the matching model method performs the move, and the tree updates from the
 * models' collections.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Util;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.DragDrop;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
	public partial class MenuEditor : UserControl
	{
		private IMenuRootModel m_rootModel;
		public MenuEditor()
		{
			InitializeComponent();
			previewBorder.Child = Helper.MelveVo?.CreateMenuPreviewControl();
			// DataContext may still be null here; OnDataContextChanged subscribes once a root
			// model arrives.
			m_rootModel = DataContext as IMenuRootModel;
			if(m_rootModel != null) {
                System.Windows.WeakEventManager<IMenuRootModel, System.EventArgs>.AddHandler(m_rootModel, "ExpandAll", ExpandAllEvent);
            }
        }

		private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// The handler is removed from the previous root before switching, so an old model
			// cannot expand this tree.
			if(m_rootModel != null) {
				System.Windows.WeakEventManager<IMenuRootModel, System.EventArgs>.RemoveHandler(m_rootModel, "ExpandAll", ExpandAllEvent);
			}
			m_rootModel = DataContext as IMenuRootModel;
			if(m_rootModel != null) {
				System.Windows.WeakEventManager<IMenuRootModel, System.EventArgs>.AddHandler(m_rootModel, "ExpandAll", ExpandAllEvent);
			}
		}

		void ExpandAllEvent(object sender, System.EventArgs e)
		{
			treeListView.ExpandAllNodes();
		}

		private void TreeListStartDrag(object sender, TreeListStartDragEventArgs e)
		{
			// A read-only root blocks every drag. Otherwise only rows holding a menu item model
			// can be dragged.
			if(m_rootModel?.IsReadOnly ?? false) {
				e.CanDrag = false;
			} else if(e.Node.Content is MenuItemBaseModel) {
                e.CanDrag = true;
            }
			else {
                e.CanDrag = false;
            }
        }

		private void TreeListDragOver(object sender, TreeListDragOverEventArgs e)
		{
			e.ShowDragInfo = false;
			// Each row resets AllowDrop to false before checking, so the value left after the loop
			// is the result for the last row.
			foreach(object row in e.DraggedRows) {
				MenuItemBaseModel draggedItem = ((TreeListNode)row).Content as MenuItemBaseModel;
				MenuItemBaseModel targetItem = e.TargetNode?.Content as MenuItemBaseModel;
				if(draggedItem == null) {
					e.Handled = true;
					e.AllowDrop = false;
					return;
				}
				e.AllowDrop = false;
				e.Handled = true;
				// Before and After drops make the dragged item a sibling of the target. Into drops
				// make it a child, subject to the target's CanBeSibling and CanBeChild rules.
				if(e.DropTargetType == DropTargetType.InsertRowsBefore || e.DropTargetType == DropTargetType.InsertRowsAfter) {
					if(targetItem.CanBeSibling(draggedItem)) {
						e.AllowDrop = true;
					}
				} else if(e.DropTargetType == DropTargetType.InsertRowsIntoNode || e.DropTargetType == DropTargetType.InsertRowsIntoGroup) {
					if(targetItem.CanBeChild(draggedItem)) {
						e.AllowDrop = true;
					}
				} else if(e.DropTargetType == DropTargetType.None && draggedItem is MainMenuItemBaseModel) {
					e.AllowDrop = true;
				}
			}
		}

		private void TreeListDrop(object sender, TreeListDropEventArgs e)
		{
			e.Handled = true;
			foreach(object row in e.DraggedRows) {
				MenuItemBaseModel draggedItem = ((TreeListNode)row).Content as MenuItemBaseModel;
				MenuItemBaseModel targetItem = e.TargetNode?.Content as MenuItemBaseModel;
				// Re-checks the same rules as DragOver, so a drop the models reject does nothing.
				if(e.DropTargetType == DropTargetType.InsertRowsBefore || e.DropTargetType == DropTargetType.InsertRowsAfter) {
					if(targetItem.CanBeSibling(draggedItem)) {
						// The bool argument is true for InsertRowsAfter, placing the item after
						// the target rather than before it.
						targetItem.AddSibling(draggedItem, e.DropTargetType == DropTargetType.InsertRowsAfter);
					}
				} else if(e.DropTargetType == DropTargetType.InsertRowsIntoNode || e.DropTargetType == DropTargetType.InsertRowsIntoGroup) {
					if(targetItem.CanBeChild(draggedItem)) {
						targetItem.AddChild(draggedItem);
					}
				} else if(e.DropTargetType == DropTargetType.None || e.DropTargetType == DropTargetType.DataArea) {
					if(draggedItem is MainMenuItemBaseModel mainItem) {
						// The root is read before RemoveFromParent so it is still known when the
						// item is re-added at the end of the root list. Expanding afterwards shows
						// the moved entry.
						IMenuRootModel root = mainItem.Parent;
						mainItem.RemoveFromParent();
						root.Items.Add(mainItem);
						mainItem.Parent = root;
						root.OnExpandAll();
					}
				}
			}
		}
	}
}
