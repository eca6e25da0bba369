using MelnoTec.ERP.Connection;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Add new interface tree item in context.
    /// </summary>
    internal class ERPNewInterfaceTreeItem : ERPTreeItem
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="elementCache">Element cache.</param>
        public ERPNewInterfaceTreeItem(MgmtCache elementCache) : base (elementCache)
		{
            // Sets the icon once in the constructor, since this item has no state that could
            // change it.
            SetIcon();
		}

        /// <inheritdoc/>
        protected override void SetIcon()
        {
            IconName = "CreateNewIF";
        }

        /// <inheritdoc/>
        public override string DisplayName { get => tr._("AddInterface"); }

        /// <inheritdoc/>
        public override string InternalName => string.Empty;

        /// <inheritdoc/>
        public override int ID => -1;

        /// <inheritdoc/>
        public override int Parent => 0;

        /// <inheritdoc/>
        public override string ToString()
        {
            return DisplayName;
        }
	}
}
