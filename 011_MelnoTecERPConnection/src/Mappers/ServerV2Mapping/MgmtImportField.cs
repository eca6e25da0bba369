using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportField), typeof(MgmtImportField))]
    internal partial class MgmtImportFieldMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtImportField, MgmtImportField>
    {
    }

    [GeneratedMapper(typeof(MgmtImportField), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportField))]
    internal partial class MgmtImportFieldMapper1 : TypeMapperBase<MgmtImportField, MelnoTec.ERP.Connection.ServerV2.MgmtImportField>
    {
    }
}
