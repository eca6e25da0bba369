/*
 * Root node that stands for the dialog's current entity. It always starts expanded and carries a
 * script container typed as the entity wrapper, with an empty internal name and the localized
 * current-entity title. Its ScriptDisplayMode flag is what DialogFieldRootItem reports as
 * WithRefchilds for the field nodes below it.
 */
using System;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogCurrentEntityItem : ERPTreeItem
    {
        public DialogCurrentEntityItem(MgmtDialog dialog, MgmtCache elementCache, bool scriptDisplay=true) : base(elementCache)
        {
            Dialog = dialog;
            IsExpanded = true;
            ScriptDisplayMode = scriptDisplay;
            SetIcon();

            ScriptContainer = new ScriptClassData()
            {
                DisplayName = Common.tr._("Script.getEntity.current_entity_title", Array.Empty<object>()),
                InternalName = string.Empty,
                IconName = "Feld_rotA",
                ScriptType = typeof(JSEntityWrapper)
            };
        }

        public MgmtDialog Dialog { get; }

        public bool ScriptDisplayMode { get; }

        public ScriptClassData ScriptContainer { get; }

        public override string DisplayName => Common.tr._("Script.getEntity.current_entity_title", Array.Empty<object>());

        /// <summary>
        /// A fixed marker name rather than a dialog field name, so this node cannot collide with a
        /// real field.
        /// </summary>
        public override string InternalName => "#CURRENT_ENTITY#";

        public override int Parent => 0;

        public override int ID => 0;

        protected override void SetIcon()
        {
            IconName = "Feld_rotA";
        }
    }
}
