using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtInterfaceField), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField))]
    internal partial class MgmtInterfaceFieldMapper : TypeMapperBase<MgmtInterfaceField, MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField>
    {
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField), typeof(MgmtInterfaceField))]
    internal partial class MgmtInterfaceFieldMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField, MgmtInterfaceField>
    {
    }
}
