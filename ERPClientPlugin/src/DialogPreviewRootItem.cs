/*
 * Represents the fixed "Preview" heading node of a dialog in the tree. It holds the dialog and
 * shows a label translated through tr._. Its internal name is its own class name, and its icon is
 * a constant image path. Parent and ID are both 0, as in the preview item nodes.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogPreviewRootItem : ERPTreeItem
    {
        #region Properties
        public MelnoTec.ERP.Connection.MgmtDialog Dialog { get; }
        #endregion Properties

        #region Overrides
        public override string DisplayName { get { return tr._("Preview"); } }


        public override string InternalName { get { return nameof(DialogPreviewRootItem); } }

        public override int Parent { get { return 0; } }
        public override int ID { get { return 0; } }
        #endregion Overrides

        #region Constructor
        public DialogPreviewRootItem(MgmtDialog dialog, MgmtCache elementCache) : base(elementCache)
        {
            Dialog = dialog;
            SetIcon();
        }
        #endregion Constructor

        #region Methods
        protected override void SetIcon()
        {
            IconName = "Images/Dialog_Preview_16x16.png";
        }
        #endregion Methods
    }
}
