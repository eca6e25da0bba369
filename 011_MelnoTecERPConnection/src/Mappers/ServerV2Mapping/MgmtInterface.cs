using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterface), typeof(MgmtInterface))]
    internal partial class MgmtInterfaceMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtInterface, MgmtInterface>
    {
    }

    [GeneratedMapper(typeof(MgmtInterface), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterface), IgnoredMembers = new[] { "ReferencingColumn" })]
    internal partial class MgmtInterfaceMapper1 : TypeMapperBase<MgmtInterface, MelnoTec.ERP.Connection.ServerV2.MgmtInterface>
    {
    }
}
