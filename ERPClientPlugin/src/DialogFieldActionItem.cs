/*
 * Collapsed leaf node for one view action. Its label, internal name and icon come straight from
 * the action, and both Parent and ID are 0. A null action yields empty names.
 */
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogFieldActionItem : ERPTreeItem
    {
        public DialogFieldActionItem(MgmtViewAction action, MgmtCache elementCache) : base(elementCache)
        {
            Action = action;
            IsExpanded = false;
            SetIcon();
        }

        public MgmtViewAction Action { get; }

        public override string DisplayName => Action?.DisplayName ?? string.Empty;

        public override string InternalName => Action?.ActionName ?? string.Empty;

        public override int Parent => 0;

        public override int ID => 0;

        protected override void SetIcon()
        {
            // With a null action, or an action without an icon, IconName becomes null rather than
            // DefaultIcon.
            IconName = Action?.IconName;
        }
    }
}
