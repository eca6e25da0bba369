/*
 * Copies a server-side import field into the client-side import field, one property at a time. The
 * file import config mapper asks the shared mapper for this same type pair for each of its import
 * fields.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPImportField), typeof(Connection.ERPImportField))]
internal partial class ERPImportFieldMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPImportField, global::MelnoTec.ERP.Connection.ERPImportField>
{
    protected override global::MelnoTec.ERP.Connection.ERPImportField Map(global::MelnoTec.ERP.Connection.ServerV2.ERPImportField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        // A null source yields null instead of an empty field object.
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ERPImportField
        {
            InternalName = source.InternalName,
            DisplayName = source.DisplayName,
        };
    }
}
