using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Fixed container node for saved views; it always reports ID 0 and takes the application's Id
    /// as its parent, or 0 without an application.
    /// </summary>
    internal class VirtualGroupContainerTreeItem : ERPTreeItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualGroupContainerTreeItem"/> class.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <param name="elementCache">The element cache.</param>
        public VirtualGroupContainerTreeItem(MgmtApplication app, MgmtCache elementCache) 
            : base(elementCache)
        {
            ParentApp = app;
            SetIcon();
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public override string DisplayName
        {
            get { return tr._("Gespeicherte Sichten"); }
        }

        /// <summary>
        /// Gets the internal name.
        /// </summary>
        public override string InternalName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        public override int Parent
        {
            // A null application yields parent 0, the same as the container's own ID.
            get { return ParentApp?.Id ?? 0; }
        }

        /// <summary>
        /// Gets the unique identifier.
        /// </summary>
        public override int ID
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the parent application.
        /// </summary>
        public MgmtApplication ParentApp { get; }

        /// <summary>
        /// Sets the icon.
        /// </summary>
        protected override void SetIcon()
        {
            IconName = "Type2";
        }
    }
}
