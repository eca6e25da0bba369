using MelnoTec.ERP.Connection;
using DevExpress.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping {
    #region SortOrder
    #region SortOrderToColumnSortOrder
    /// <summary>
    /// Enum mapper from the ERP sort order to the DevExpress column sort order, built with
    /// base(false).
    /// </summary>
    class SortOrderColumnSortOrderMapper : MelnoTec.Mapping.Abstractions.EnumTypeMapperBase<SortOrder, ColumnSortOrder> {
        public SortOrderColumnSortOrderMapper()
            : base(false) { }
    }
    #endregion //SortOrderToColumnSortOrder
    #region ColumnSortOrderToSortOrder
    /// <summary>
    /// Reverse enum mapper from DevExpress ColumnSortOrder back to the ERP SortOrder.
    /// </summary>
    class SortOrderColumnSortOrderMapper1 : MelnoTec.Mapping.Abstractions.EnumTypeMapperBase<ColumnSortOrder, SortOrder> {
        public SortOrderColumnSortOrderMapper1()
            : base(false) { }
    }
    #endregion //ColumnSortOrderToSortOrder
    #endregion // SortOrder
}
