using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The ERP grid service for controlling the functionality of <see cref="ERPGrid"/> instances
    /// and their wrapped <see cref="DevExpress.Xpf.Grid.GridControl"/> object using
    /// the DevExpress MVVM-Infrastructure.
    /// </summary>
    internal class ERPGridService : ServiceBase, IERPGridService
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ERPGridService()
        {
        }

        /// <summary>
        /// Gets the wrapping ERP Grid object.
        /// </summary>
        private MelnoTec.DMS.ClientPlugin.ERP.Dialogs.ERPGrid Grid { get { return this.AssociatedObject as MelnoTec.DMS.ClientPlugin.ERP.Dialogs.ERPGrid; } }

        /// <inheritdoc/>
        public GridControl GridControl { get { return Grid?.grid; } }

        /// <inheritdoc/>
        public IViewEntityContainer ViewEntityContainer { get { return Grid; } }
    }
}
