/*
 * Clones a MgmtScanProfileFieldAssignment by copying FieldName, Value and Expression into a new
 * instance; a null source gives null.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region MgmtScanProfileFieldAssignment

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(MgmtScanProfileFieldAssignment), typeof(MgmtScanProfileFieldAssignment))]
    class MgmtScanProfileFieldAssignmentMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<MgmtScanProfileFieldAssignment, MgmtScanProfileFieldAssignment>
    {
        protected override MgmtScanProfileFieldAssignment Map(MgmtScanProfileFieldAssignment source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            // Only these three properties reach the copy, so a property added to the type must be
            // listed here or the copy keeps its default.
            return new MgmtScanProfileFieldAssignment()
            {
                FieldName = source.FieldName,
                Value = source.Value,
                Expression = source.Expression,
            };
        }
    }
    #endregion //MgmtScanProfileFieldAssignment
}
