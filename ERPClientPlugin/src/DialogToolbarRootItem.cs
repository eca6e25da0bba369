/*
 * Represents the "Toolbar Buttons" heading node of a dialog, with a label translated through tr._.
 * Its internal name is its own class name, and its icon is a fixed image path. It holds the dialog
 * it was created for and reports 0 for both Parent and ID.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogToolbarRootItem : ERPTreeItem
    {
        #region Properties
        public MelnoTec.ERP.Connection.MgmtDialog Dialog { get; }
        #endregion Properties

        #region Overrides
        public override string DisplayName { get { return tr._("Toolbar Buttons"); } }

        public override string InternalName { get { return nameof(DialogToolbarRootItem); } }

        public override int Parent { get { return 0; } }
        public override int ID { get { return 0; } }
        #endregion Overrides

        #region Constructor
        public DialogToolbarRootItem(MgmtDialog dialog, MgmtCache elementCache) : base(elementCache)
        {
            Dialog = dialog;

            // Set before SetIcon so the heading starts collapsed; DialogPreviewRootItem leaves
            // this at the base default.
            IsExpanded = false;
            SetIcon();
        }
        #endregion Constructor

        #region Methods
        protected override void SetIcon()
        {
            IconName = "Images/Dialog_ButtonToolbar_16x16.png";
        }
        #endregion Methods
    }
}
