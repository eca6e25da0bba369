/*
 * Collapsed grouping node that heads a dialog field's actions. It has a localized label, a fixed
 * screen icon and no internal name; the field is only stored for callers, and Parent and ID are
 * both 0.
 */
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogFieldActionRootItem : ERPTreeItem
    {
        public DialogFieldActionRootItem(MgmtDialogField field, MgmtCache elementCache) : base(elementCache)
        {
            Field = field;
            IsExpanded = false;

            SetIcon();
        }

        public MgmtDialogField Field { get; }

        public override string DisplayName => Common.tr._("Tool.ERP.DialogFieldActionItemRootLabel", Array.Empty<object>());

        public override string InternalName => string.Empty;

        public override int Parent => 0;

        public override int ID => 0;

        protected override void SetIcon()
        {
            IconName = "MelnoTec_Screen_RoundInside";
        }
    }
}
