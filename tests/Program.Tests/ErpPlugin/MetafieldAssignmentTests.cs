using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// A document column's metadata field assignments as the metafield tree's nodes (TableColumnWithMetaField)
    /// keep them in the configuration's shared list; the tree control is left out.
    /// </summary>
    public class MetafieldAssignmentTests
    {
        [Fact]
        public void ClearingTheFieldOfAColumnWithoutAnAssignment_LeavesItWithoutAField()
        {
            var fields = new ObservableBindingList<ColumnWithMetaField>();
            var node = new TableColumnWithMetaField(null, new MgmtTableFieldWrapper(new MgmtTableColumn { ColumnName = "Customer" }, null), fields, null);

            node.Field = null;

            Assert.Null(node.Field);
        }
    }
}
