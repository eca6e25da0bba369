/*
 * Holds a server URI, a view ID and a PivotState together as plain settable properties, with no
 * validation or derived values.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot
{
    public class PivotViewState
    {
        public PivotViewState()
        {
        }

        public string ServerURI
        {
            get;
            set;
        }
        public string ViewID
        {
            get;
            set;
        }
        public PivotState State
        {
            get;
            set;
        }
    }
}
