using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPViewColumn), typeof(Connection.ERPViewColumn))]
internal partial class ERPViewColumnMapper
{
}

[GeneratedMapper(typeof(Connection.ERPViewColumn), typeof(MelnoTec.ERP.Connection.ServerV2.ERPViewColumn))]
internal partial class ERPViewColumnMapper1
{
}
