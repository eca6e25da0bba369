using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

/// <summary>
/// Lets callers ask for the interface type; each menu is built as the concrete client menu through
/// the generated mapper.
/// </summary>
internal class ERPMenuIERPMenuMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPMenu, IERPMenu>
{
    protected override IERPMenu Map(MelnoTec.ERP.Connection.ServerV2.ERPMenu source, IMapper mapper) => mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPMenu, Connection.ERPMenu>(source);
}

[GeneratedMapper(typeof(IERPMenu), typeof(MelnoTec.ERP.Connection.ServerV2.ERPMenu), IgnoredMembers = [nameof(Connection.ERPMenu.Action), nameof(Connection.ERPMenu.ActionParameter)])]
internal partial class IERPMenuMapper
{
}
