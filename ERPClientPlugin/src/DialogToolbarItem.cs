/*
 * Wraps one dialog toolbar action as a tree node that starts collapsed. Its label and internal
 * name come straight from the action and fall back to an empty string when the action or the value
 * is missing.
 */
using System;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogToolbarItem : ERPTreeItem
    {
        #region Properties
        public MelnoTec.ERP.Connection.MgmtDialogAction Action { get; }
        #endregion Properties

        #region Overrides
        public override string DisplayName { get { return this.Action?.DisplayName ?? string.Empty; } }
        public override string InternalName { get { return Action?.Name ?? string.Empty; } }
        public override int Parent { get { return 0; } }
        public override int ID { get { return 0; } }
        #endregion Overrides

        #region Constructor
        public DialogToolbarItem(MgmtDialogAction action, MgmtCache elementCache) : base(elementCache)
        {
            Action = action;

            IsExpanded = false;
            SetIcon();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Unlike the preview nodes there is no DefaultIcon fallback here, so a null action or icon
        /// name leaves IconName null.
        /// </summary>
        protected override void SetIcon() => IconName = Action?.IconName;
        #endregion Methods
    }
}
