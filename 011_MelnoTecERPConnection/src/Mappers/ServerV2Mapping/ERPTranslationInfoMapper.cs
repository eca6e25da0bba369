using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo), typeof(Connection.ERPTranslationInfo))]
internal partial class ERPTranslationInfoMapper
{
}

[GeneratedMapper(typeof(Connection.ERPTranslationInfo), typeof(MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo))]
internal partial class ERPTranslationInfoMapper1
{
}
