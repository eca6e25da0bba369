/*
 * Shows one ApplicationConfigItem as a tree node whose IDs come from name hash codes. A node
 * without a parent gets Parent 0.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ERPConfigTreeItem : ERPTreeItem
    {
        public ERPConfigTreeItem(ApplicationConfigItem item, MgmtCache elementCache)
            : base(elementCache)
        {
            Item = item;

            // Must follow the Item assignment because SetIcon reads Item.
            SetIcon();
        }

        public ApplicationConfigItem Item { get; }

        public override string DisplayName => Item?.DisplayName ?? string.Empty;

        /// <summary>
        /// Group items report an empty internal name.
        /// </summary>
        public override string InternalName => this.Item.IsGroup ? string.Empty : Item?.Name ?? string.Empty;

        /// <summary>
        /// Parent and ID use string hash codes, so two items whose names are equal get the same ID.
        /// </summary>
        public override int Parent => Item?.Parent?.Name?.GetHashCode() ?? 0;
        public override int ID => Item?.Name?.GetHashCode() ?? 0;

        protected override void SetIcon()
        {
            IconName = Item?.IconName;
        }
    }
}
