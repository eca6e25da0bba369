/*
 * Value type pairing a ChartType with a Name string; copies on assignment.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Models {
    public struct ChartTypeSelection {
        #region Properties
        public ChartType Type { get; set; }
        public string Name { get; set; }
        #endregion
    }
}
