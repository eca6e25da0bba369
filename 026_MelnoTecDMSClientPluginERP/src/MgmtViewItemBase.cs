using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Base for tree items that show a management view. Subclasses supply the application id, the
    /// reload logic and the view group handling.
    /// </summary>
    internal abstract class MgmtViewItemBase : TreeItemBase
    {
        public MgmtViewItemBase(TreeItemBase parent, string id, string name, string itemId)
            : base(parent, id, name, itemId)
        {
        }

        public abstract int ApplicationId { get; }
        public abstract void Reload();
        public abstract MgmtViewGroup Group { get; }
        public abstract void SetViewGroup(MgmtViewGroup group);
    }
}
