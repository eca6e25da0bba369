/*
 * Control wrapper tied to an addon's ERP connection that produces no visual element, since
 * CreateControl returns null.
 */
using System.Windows;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DummyControlWrapper : BaseControlWrapper
    {
        public DummyControlWrapper(ConnectionAddon connectionAddOn) : base(connectionAddOn.ERPConnection)
        {
        }

        public override FrameworkElement CreateControl()
        {
            return null;
        }
    }
}
