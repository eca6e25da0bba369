/*
 * Copies a server scan profile field assignment, with its field name, value and expression, into
 * its client counterpart. The scan profile mapper requests this type pair for each item of
 * FieldAssignment.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPScanProfileFieldAssignment), typeof(Connection.ERPScanProfileFieldAssignment))]
internal partial class ERPScanProfileFieldAssignmentMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPScanProfileFieldAssignment, global::MelnoTec.ERP.Connection.ERPScanProfileFieldAssignment>
{
    protected override global::MelnoTec.ERP.Connection.ERPScanProfileFieldAssignment Map(global::MelnoTec.ERP.Connection.ServerV2.ERPScanProfileFieldAssignment source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ERPScanProfileFieldAssignment
        {
            // All three members are plain assignments, so no nested mapping is involved and each
            // value is taken as the server sent it.
            FieldName = source.FieldName,
            Value = source.Value,
            Expression = source.Expression,
        };
    }
}
