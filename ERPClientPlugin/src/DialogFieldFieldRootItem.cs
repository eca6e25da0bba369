/*
 * Expanded grouping node that heads the columns of one dialog field. It uses the same label key
 * and screen icon as DialogFieldRootItem, has no internal name, and only stores the field.
 */
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogFieldFieldRootItem : ERPTreeItem
    {
        public DialogFieldFieldRootItem(MgmtDialogField field, MgmtCache elementCache) : base(elementCache)
        {
            Field = field;

            IsExpanded = true;
            SetIcon();
        }

        public MgmtDialogField Field { get; }

        public override string DisplayName => Common.tr._("Tool.ERP.DialogFieldColumnItemRootLabel", Array.Empty<object>());

        public override string InternalName => string.Empty;
        public override int Parent => 0;

        public override int ID => 0;

        protected override void SetIcon()
        {
            IconName = "MelnoTec_Screen_RoundInside";
        }
    }
}
