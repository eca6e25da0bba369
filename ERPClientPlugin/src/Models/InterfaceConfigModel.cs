/*
 * Adds nothing to ConfigModelBase beyond a public parameterless constructor.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class InterfaceConfigModel : ConfigModelBase
    {
        public InterfaceConfigModel() {}
    }
}
