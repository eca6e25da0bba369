/*
 * Tree node for one dialog field listed under a controls root. It takes its name, id, icon and
 * tooltip from the field, and it exposes script members only when its root has script elements
 * turned on. The field's data type chooses the script wrapper type offered for the control.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogControlItem : ScriptContainerTreeItem
    {
        DialogControlRootItem m_parent;

        public DialogControlItem(DialogControlRootItem parent,  MgmtDialogField field) : base(field, parent.ElementCache)
        {
            m_parent = parent;
            SetIcon();
            ToolTip = field?.Field?.Description;
        }

        /// <summary>
        /// Falls back to the inherited UndefinedName, not an empty string, so an unnamed field
        /// still shows a label.
        /// </summary>
        public override string DisplayName => Field?.DisplayName ?? UndefinedName;

        public override string InternalName => Field?.Name ?? string.Empty;
        
        /// <summary>
        /// DialogControlRootItem.ID is always 0, so this evaluates to 0 whether or not a parent is
        /// set.
        /// </summary>
        public override int Parent => m_parent?.ID ?? 0;

        public override int ID => Field?.Field?.Id ?? 0;

        public override bool ShowToolTip { get => !string.IsNullOrWhiteSpace(ToolTip); protected set { } }


        public override TreeItemData[] ScriptMembers
        {
            get
            {
                // A missing parent is treated like script display being off, which hides the
                // members.
                if (!(m_parent?.ShowScriptElements ?? false)) return null;
                return base.ScriptMembers;
            }
        }

        public override Type GetScriptType(MgmtDialogField field)
        {
            if (field?.Field?.Type != null)
            {
                // Entity and lookup fields refer to other records and get the reference wrapper.
                // Any other typed field gets the plain wrapper, and a field without a type gets no
                // script type.
                if(field.Field.Type == ERPDataType.Entity || field.Field.Type == ERPDataType.LookupValue)
                {
                    return typeof(JSReferrenceFieldControlWrapper);
                }
                return typeof(JSFieldControlWrapper);
            }
            return null;
        }

        protected override void SetIcon()
        {
            IconName = Field?.Field?.Type != null ? TypeHelpers.GetIconName(Field.Field.Type) : DefaultIcon;
        }
    }
}
