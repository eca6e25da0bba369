/*
 * Converts between a plain double and DevExpress's GridColumnWidth in both directions, so widths
 * can be held as numbers and applied to grid columns.
 */
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region DoubleGridColumnWidth

    #region DoubleToXpfGridColumnWidth

    class DoubleGridColumnWidthMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<double, GridColumnWidth>
    {
        protected override GridColumnWidth Map(double source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // The double goes straight into the constructor, so 120.0 gives a width whose Value is
            // 120.
            return new DevExpress.Xpf.Grid.GridColumnWidth(source);
        }
    }
    #endregion //DoubleToXpfGridColumnWidth

    #region XpfGridColumnWidthToDouble

    class DoubleGridColumnWidthMapper1 : MelnoTec.Mapping.Abstractions.TypeMapperBase<GridColumnWidth, double>
    {
        protected override double Map(GridColumnWidth source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // Only Value is read back, so the width from the example above returns 120.
            return source.Value;
        }
    }
    #endregion //XpfGridColumnWidthToDouble
    #endregion //DoubleGridColumnWidth
}
