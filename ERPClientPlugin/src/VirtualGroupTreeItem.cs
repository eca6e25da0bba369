namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using MelnoTec.ERP.Util;
    using MelnoTec.ERP.Connection;
    using MelnoTec.Common;

    internal class VirtualGroupTreeItem : ERPTreeItem
    {
        /// <summary>
        /// The parent
        /// </summary>
        private VirtualGroupContainerTreeItem m_parent;

        /// <summary>
        /// The virtual group
        /// </summary>
        private MgmtVirtualGroup m_virtualGroup;   

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualGroupTreeItem"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="vg">The vg.</param>
        public VirtualGroupTreeItem(VirtualGroupContainerTreeItem parent, MgmtVirtualGroup vg)
            : base(parent?.ElementCache)
        {
            m_virtualGroup = vg;
            m_parent = parent;
            SetIcon();
            // The description is read from vg directly, so a null vg fails here even though parent
            // may be null.
            this.ToolTip = vg.Description;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName
        {
            get { return m_virtualGroup.DisplayName; }
        }

        /// <summary>
        /// Gets the internal name.
        /// </summary>
        public override string InternalName
        {
            get { return m_virtualGroup.Name; }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        public override int Parent
        {
            // Child items refer to the container's ID, which is always 0 here, so all saved views
            // share the same parent value.
            get { return m_parent?.ID ?? 0; }
        }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        public override int ID
        {
            get { return m_virtualGroup.Id; }
        }

        /// <summary>
        /// Gets a value indicating whether [show tool tip].
        /// </summary>
        public override bool ShowToolTip
        {
            // The tooltip is shown only for non-blank text; the setter ignores values so this
            // stays derived from ToolTip.
            get { return !string.IsNullOrWhiteSpace(this.ToolTip); }
            protected set { }
        }

        /// <summary>
        /// Sets the icon.
        /// </summary>
        protected override void SetIcon()
        {
            this.IconName = "Type2";
        }
    }
}
