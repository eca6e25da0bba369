/*
 * Tree node for one field of the dialog's current entity, placed under a DialogFieldRootItem. It
 * takes its name, id, icon and description tooltip from the field. ScriptAsSubnode marks entity
 * and lookup fields, whose script members belong under a subnode. WithRefChilds is a flag passed
 * in by the creator.
 */
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogFieldItem : ScriptContainerTreeItem
    {
        /// <summary>
        /// field and field.Field must be non-null, because the tooltip here and ScriptAsSubnode
        /// dereference them without checks.
        /// </summary>
        public DialogFieldItem(DialogFieldRootItem parent, MgmtDialogField field, MgmtCache elementCache, bool withRefChilds) : base(field, elementCache)
        {
            ParentNode = parent;
            WithRefChilds = withRefChilds;

            SetIcon();
            ToolTip = field.Field.Description;
        }

        public bool WithRefChilds { get; }

        public bool ScriptAsSubnode => Field.Field.Type == ERPDataType.LookupValue || Field.Field.Type == ERPDataType.Entity;

        public DialogFieldRootItem ParentNode { get; }

        /// <summary>
        /// Resolved through the parent node each time, so it is null when the node has no parent.
        /// </summary>
        public DialogCurrentEntityItem ParentEntity => ParentNode?.ParentEntity;

        public override string DisplayName => Field?.DisplayName ?? string.Empty;

        public override string InternalName => Field?.Name ?? string.Empty;

        /// <summary>
        /// DialogFieldRootItem.ID is always 0, so this is 0 in every case.
        /// </summary>
        public override int Parent => ParentNode?.ID ?? 0;

        public override int ID => Field?.Field?.Id ?? 0;

        public override bool ShowToolTip { get => !string.IsNullOrWhiteSpace(ToolTip); protected set { } }

        protected override void SetIcon()
        {
            if (Field?.Field != null)
            {
                IconName = TypeHelpers.GetIconName(Field.Field.Type);
                return;
            }

            IconName = DefaultIcon;
        }
    }
}
