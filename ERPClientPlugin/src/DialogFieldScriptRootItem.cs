/*
 * Script container node for a single dialog field. It shows the current-entity title and the red
 * field icon, and it has no internal name; Parent and ID are both 0.
 */
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogFieldScriptRootItem : ScriptContainerTreeItem
    {
        public DialogFieldScriptRootItem(MgmtDialogField field, MgmtCache elementCache) : base(field, elementCache)
        {
            SetIcon();
        }

        public override string DisplayName => Common.tr._("Script.getEntity.current_entity_title", Array.Empty<object>());

        public override string InternalName => string.Empty;

        public override int Parent => 0;

        public override int ID => 0;

        protected override void SetIcon()
        {
            IconName = "Feld_rotA";
        }
    }
}
