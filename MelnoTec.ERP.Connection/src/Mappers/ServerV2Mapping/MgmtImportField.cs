/*
 * Converts an import field between the server type and the client type, with one converter for
 * each direction, and both copy DisplayName and InternalName unchanged. The unqualified name
 * MgmtImportField resolves to the client type, because C# searches the enclosing namespace before
 * the using directives, so the ServerV2 type has to be written out in full.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportField), typeof(MgmtImportField))]
    internal partial class MgmtImportFieldMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtImportField, MgmtImportField>
    {
        /// <summary>
        /// This converts server to client. Both members are assigned directly, so the mapper
        /// argument is not used.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtImportField Map(global::MelnoTec.ERP.Connection.ServerV2.MgmtImportField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null source returns null instead of failing when it reads DisplayName.
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.MgmtImportField
            {
                DisplayName = source.DisplayName,
                InternalName = source.InternalName,
            };
        }
    }

    [GeneratedMapper(typeof(MgmtImportField), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportField))]
    internal partial class MgmtImportFieldMapper1 : TypeMapperBase<MgmtImportField, MelnoTec.ERP.Connection.ServerV2.MgmtImportField>
    {
        /// <summary>
        /// This converts client to server and mirrors the method above. A member added in one
        /// direction needs the same line in the other.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ServerV2.MgmtImportField Map(global::MelnoTec.ERP.Connection.MgmtImportField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.MgmtImportField
            {
                DisplayName = source.DisplayName,
                InternalName = source.InternalName,
            };
        }
    }
}
