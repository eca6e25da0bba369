using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPRootProperties), typeof(Connection.ERPRootProperties))]
internal partial class ERPRootPropertiesMapper
{
    // Manual Mapping:
    private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.ERPRootProperties source, Connection.ERPRootProperties destination, IMapper mapper)
    {
        // A non-empty server menu list is mapped item by item; a null or empty list falls back to
        // building menus from the root properties.
        if (source.Menu != null && source.Menu.Any())
        {
            destination.Menu = source.Menu.Select(m => mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPMenu, Connection.ERPMenu>(m)).ToArray();
        }
        else
        {
            // The fallback result replaces whatever the generated mapping put into Menu.
            destination.Menu = MenuConverter.ConvertMenu(source);
        }
    }
}
