using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(Connection.ERPViewConfiguration), typeof(MelnoTec.ERP.Connection.ServerV2.ERPViewConfiguration))]
internal partial class ERPViewConfigurationMapper
{
}
