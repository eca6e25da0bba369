using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;

namespace TorroNix.Preview
{
    /// <summary>
    /// Will not be visible in preview
    /// Preview will be provided to parent/main preview controller
    /// </summary>
    internal class NestedPreviewController : PreviewController, INestedPreviewController
    {
        public NestedPreviewController(IParentWindow pwin) : base(pwin)
        {
        }

        /// <summary>
        /// Stored through the base class's value store under this name.
        /// </summary>
        public bool HideFallbackBorder
        {
            get { return GetValue<bool>("HideFallbackBorder"); }
            set { SetValue(value, "HideFallbackBorder"); }
        }
    }
}
