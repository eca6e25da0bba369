using DevExpress.Xpf.Grid;
using TorroNix.SystemItems;

namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// A node of an item tree shown in a tree list: the item it stands for (FieldManagementModel.RemovingItem
    /// compares it with the selected item).
    /// </summary>
    internal class FSNode : TreeListNode
    {
        public FSNode(BaseItem item)
        {
            Item = item;
            Content = item;
        }

        public BaseItem Item { get; }
    }
}
