/*
 * A parentless tree node that shows a fixed set of items as its children. The items are copied
 * into its own collection once, at construction.
 */
using MelnoTec.Common.WPF.TreeView;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
internal class MgmtItemContainer : TreeItemBase
{
    public override ObservableCollection<IDynTreeItem> ChildItems => childItems;

    private ObservableCollection<IDynTreeItem> childItems;

    public MgmtItemContainer(IEnumerable<TreeItemBase> items)
        : base(null, w.bcm(-643491745), string.Empty, w.bcm(-643491745))
    {
        childItems = new ObservableCollection<IDynTreeItem>(items);
    }
}
