using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPViewAction), typeof(Connection.ERPViewAction))]
internal partial class ERPViewActionMapper
{
}
