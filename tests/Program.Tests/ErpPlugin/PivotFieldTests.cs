using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using MelnoTec.ERP.Connection;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// A list screen's columns (ColumnInfoServerWrapper, unsorted: their sort order maps to the grid's) as the pivot
    /// window takes them for its fields (PivotStateExtensions.InitializeFrom).
    /// </summary>
    public class PivotFieldTests
    {
        [Fact]
        public void AnExpressionColumn_TakesItsTypeFromItsStorage()
        {
            var columns = new[] { ERPStorageType.Decimal, ERPStorageType.String }.Select((storage, i) => (IColumnInfo)new ColumnInfoServerWrapper(null, new ERPViewConfiguration(),
                new ERPViewColumn { FieldName = "f" + i, DataType = ERPDataType.Expression, StorageType = storage }, i));
            var fields = PivotStateExtensions.InitializeFrom(null, columns).Fields.OrderBy(f => f.FieldName);
            Assert.Equal(new[] { ERPDataType.Decimal, ERPDataType.String }, fields.Select(f => f.DataType).ToArray());
        }
    }
}
