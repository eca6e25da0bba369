/*
 * Expanded grouping node that lists the current entity's fields. It reads the dialog and the
 * reference-children flag from its DialogCurrentEntityItem parent on each access instead of
 * copying them.
 */
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogFieldRootItem : ERPTreeItem
    {
        /// <summary>
        /// parent must be non-null, because its ElementCache is read before the null-tolerant
        /// properties below are ever used.
        /// </summary>
        public DialogFieldRootItem(DialogCurrentEntityItem parent) : base(parent.ElementCache)
        {
            ParentEntity = parent;
            IsExpanded = true;
            SetIcon();
        }

        public DialogCurrentEntityItem ParentEntity { get; }

        
        public MgmtDialog Dialog => ParentEntity?.Dialog;

        /// <summary>
        /// Mirrors the parent's ScriptDisplayMode and falls back to false without a parent.
        /// </summary>
        public bool WithRefchilds => ParentEntity?.ScriptDisplayMode ?? false;

        public override string DisplayName => Common.tr._("Tool.ERP.DialogFieldColumnItemRootLabel", Array.Empty<object>());

        public override string InternalName => string.Empty;

        public override int Parent => ParentEntity?.ID ?? 0;

        public override int ID => 0;

        protected override void SetIcon()
        {
            IconName = "MelnoTec_Screen_RoundInside";
        }
    }
}
