using System;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models;


namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The ERP tree item for dialogs.
    /// </summary>
    internal class ERPDialogTreeItem : ERPTreeItem
    {
        /// <summary>
        /// Takes the element cache explicitly, since a dialog selection helper does not supply one.
        /// </summary>
        public ERPDialogTreeItem(DialogSelectionHelper dlg, MgmtCache elementCache) : base(elementCache)
        {
            Dialog = dlg;
            // Called only after Dialog is assigned, because SetIcon reads it.
            SetIcon();
        }

        protected override void SetIcon()
        {
            // Use the dialog's own icon if it has one, otherwise fall back to the
            // icon of the selection helper.
            if (!string.IsNullOrEmpty(Dialog.Dialog?.IconName))
            {
                IconName = Dialog.Dialog.IconName;
            }
            else
            {
                IconName = Dialog.IconName;
            }
        }

        public DialogSelectionHelper Dialog { get; private set; }

        public override string DisplayName { get { return Dialog.Name; } }

        /// <summary>
        /// Dialog.Dialog may be null; the item then has an empty internal name, ID -1 and parent 0.
        /// </summary>
        public override string InternalName { get { return Dialog.Dialog?.InternalName ?? string.Empty; } }

        public override int ID { get { return Dialog.Dialog?.Id ?? -1; } }

        public override int Parent { get { return (Dialog.Dialog?.ApplicationId ?? 0); } }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
