/*
 * Describes one layout property as tree data: whether it is shown by default, whether it is
 * complex, and the child control types it may contain.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class ControlPropertyData : TreeItemData
    {
        public ControlPropertyData()
        {
        }

        public bool IsDefaultProperty { get; set; }
        public bool IsComplexProperty { get; set; }
        public ControlData[] SubControls { get; set; }
    }
}
