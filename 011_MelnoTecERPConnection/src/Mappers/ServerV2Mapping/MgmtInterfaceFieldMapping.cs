using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtInterfaceFieldMapping), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping))]
    internal partial class MgmtInterfaceFieldMappingMapper : TypeMapperBase<MgmtInterfaceFieldMapping, MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping>
    {
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping), typeof(MgmtInterfaceFieldMapping))]
    internal partial class MgmtInterfaceFieldMappingMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping, MgmtInterfaceFieldMapping>
    {
    }
}
