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
        // SortOrder has several names for each value (None, NONE, Undefined, Unspecified, ...) and
        // which one Enum.GetName gives is not fixed, so the name need not be ColumnSortOrder's: the
        // value is mapped (the three values are the same in both).
        protected override ColumnSortOrder Map(SortOrder source, MelnoTec.Mapping.Abstractions.IMapper mapper) => (ColumnSortOrder)(int)source;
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
