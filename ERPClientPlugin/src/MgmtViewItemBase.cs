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

        /// <summary>
        /// Whether <paramref name="group"/> may replace <see cref="Group"/>: only when it is newer,
        /// so a stale copy never overwrites fresher data; when either timestamp is null it always
        /// may.
        /// </summary>
        protected bool IsNewerThanGroup(MgmtViewGroup group)
        {
            return Group?.Timestamp == null || group?.Timestamp == null || group.Timestamp > Group.Timestamp;
        }
    }
}
