/*
 * Replaces the captions of five scheduler context-menu items after the base localizer has filled
 * its string table; every other string keeps its base value.
 */
using MelnoTec.Common;
using DevExpress.Xpf.Scheduling.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    class CustomSchedulerLocalizer : SchedulerLocalizer
    {
        public CustomSchedulerLocalizer()
        {
        }

        protected override void PopulateStringTable()
        {
            // The base table has to be populated first, so that these AddString calls override its
            // entries.
            base.PopulateStringTable();

            this.AddString(SchedulerStringId.Menu_ContextMenuItemCaptionDelete, "remove");
            this.AddString(SchedulerStringId.Menu_ContextMenuItemCaptionCopy, "duplicate");
            this.AddString(SchedulerStringId.Menu_ContextMenuItemCaptionMove, "move");
            this.AddString(SchedulerStringId.Menu_ContextMenuItemCaptionInsert, "append");
            this.AddString(SchedulerStringId.Menu_ContextMenuItemCaptionProperties, "attributes2");
        }
    }
}
