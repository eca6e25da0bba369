/*
 * Tree node for one view column under a parent entity node. Its label and internal name come from
 * the column. The tooltip and icon prefer the linked table column, and the tooltip falls back to
 * the interface field's description. The parent's ID is reported as Parent, while this node's own
 * ID is always 0.
 */
using DevExpress.Xpf.Grid;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using System;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogFieldColumnItem : ERPTreeItem
    {
        public DialogFieldColumnItem(ERPTreeItem parent, MgmtViewColumn field, MgmtCache elementCache) : base(elementCache)
        {
            ParentEntity = parent;
            Column = field;
            SetIcon();
            // field must not be null here. If both the table column and the interface field lack a
            // description, the tooltip is null and ShowToolTip is false.
            ToolTip = field.TableColumn?.Description ?? field.InterfaceField?.Description;
        }

        public ERPTreeItem ParentEntity { get; }

        public MgmtViewColumn Column { get; }

        public override string DisplayName => Column?.DisplayName ?? string.Empty;

        public override string InternalName => Column?.FieldName ?? string.Empty;

        public override int Parent => ParentEntity?.ID ?? 0;

        public override int ID => 0;

        public override bool ShowToolTip { get => !string.IsNullOrWhiteSpace(ToolTip); protected set { } }

        protected override void SetIcon()
        {
            // Only a table column supplies a type, so a column backed only by an interface field
            // gets DefaultIcon.
            if(Column?.TableColumn != null)
            {
                IconName = TypeHelpers.GetIconName(Column.TableColumn.Type);
                return;
            }

            IconName = DefaultIcon;
        }
    }
}
