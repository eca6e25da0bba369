using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers
{
    [GeneratedMapper(typeof(ERPMenuLegacy), typeof(ERPMenuLegacy))]
	partial class ERPMenuLegacyERPMenuLegacyMapper { }

    [GeneratedMapper(typeof(ERPMenu), typeof(ERPMenu))]
	partial class ERPMenuERPMenuMapper { }

    [GeneratedMapper(typeof(MenuGroup), typeof(MenuGroup))]
	partial class MenuGroupMenuGroupMapper { }

    [GeneratedMapper(typeof(MenuItem), typeof(MenuItem))]
	partial class MenuItemMenuItemMapper { }
}
