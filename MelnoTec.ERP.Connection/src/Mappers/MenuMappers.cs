/*
 * Builds same-type copies of menu objects, so that a menu, its groups and their items can be
 * duplicated. The ERPMenu mapper assigns its simple values and hands each group to the supplied
 * IMapper as an IMenuGroup. The MenuGroup mapper hands each item on as an IMenuItem in the same
 * way, so copying descends from menu to group to item through that mapper. Each mapper returns
 * null for a null source.
 */
using System.Linq;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers
{
    [GeneratedMapper(typeof(ERPMenuLegacy), typeof(ERPMenuLegacy))]
	partial class ERPMenuLegacyERPMenuLegacyMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ERPMenuLegacy, global::MelnoTec.ERP.Connection.ERPMenuLegacy>
	{
		protected override global::MelnoTec.ERP.Connection.ERPMenuLegacy Map(global::MelnoTec.ERP.Connection.ERPMenuLegacy source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			if (source is null)
			    return null;

			// A legacy menu keeps its values in the MainMenuConfig that only its constructor sets, so the
			// copy is made by Clone, which builds a new menu over a copy of that configuration.
			return (global::MelnoTec.ERP.Connection.ERPMenuLegacy)source.Clone(null);
		}
	}

    [GeneratedMapper(typeof(ERPMenu), typeof(ERPMenu))]
	partial class ERPMenuERPMenuMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ERPMenu, global::MelnoTec.ERP.Connection.ERPMenu>
	{
		protected override global::MelnoTec.ERP.Connection.ERPMenu Map(global::MelnoTec.ERP.Connection.ERPMenu source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// A null menu maps to null instead of throwing, so a missing menu yields a missing
			// copy.
			if (source is null)
			    return null;

			// Groups is the only menu value routed back through the mapper. A null Groups stays
			// null, an empty one becomes a new empty array, and a menu with three groups yields a
			// new three-element array holding each mapped group in the same order.
			return new global::MelnoTec.ERP.Connection.ERPMenu
			{
			    Id = source.Id,
			    Name = source.Name,
			    TileName = source.TileName,
			    ActionName = source.ActionName,
			    Icon = source.Icon,
			    IndicatorAppName = source.IndicatorAppName,
			    IndicatorViewName = source.IndicatorViewName,
			    IndicatorFilter = source.IndicatorFilter,
			    Groups = source.Groups?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.IMenuGroup, global::MelnoTec.ERP.Connection.IMenuGroup>(a)).ToArray(),
			    MergeGroup = source.MergeGroup,
			    ViewName = source.ViewName,
			    AppName = source.AppName,
			    Hidden = source.Hidden,
			    Type = source.Type,
			};
		}
	}

    [GeneratedMapper(typeof(MenuGroup), typeof(MenuGroup))]
	partial class MenuGroupMenuGroupMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MenuGroup, global::MelnoTec.ERP.Connection.MenuGroup>
	{
		protected override global::MelnoTec.ERP.Connection.MenuGroup Map(global::MelnoTec.ERP.Connection.MenuGroup source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			if (source is null)
			    return null;

			return new global::MelnoTec.ERP.Connection.MenuGroup
			{
			    // Items follow the same rule as a menu's groups: null stays null, and otherwise
			    // each item is mapped as an IMenuItem into a new array of equal length and order.
			    Name = source.Name,
			    MergeName = source.MergeName,
			    Items = source.Items?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.IMenuItem, global::MelnoTec.ERP.Connection.IMenuItem>(a)).ToArray(),
			};
		}
	}

    [GeneratedMapper(typeof(MenuItem), typeof(MenuItem))]
	partial class MenuItemMenuItemMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MenuItem, global::MelnoTec.ERP.Connection.MenuItem>
	{
		protected override global::MelnoTec.ERP.Connection.MenuItem Map(global::MelnoTec.ERP.Connection.MenuItem source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			if (source is null)
			    return null;

			return new global::MelnoTec.ERP.Connection.MenuItem
			{
			    // A menu item has no nested collections, so every property is assigned directly
			    // and the mapper argument goes unused here.
			    Id = source.Id,
			    AppId = source.AppId,
			    Name = source.Name,
			    Icon = source.Icon,
			    AppName = source.AppName,
			    ViewName = source.ViewName,
			    IsFavourite = source.IsFavourite,
			    ViewAction = source.ViewAction,
			    ViewActionParameter = source.ViewActionParameter,
			    SelectEntites = source.SelectEntites,
			    SelectionFilter = source.SelectionFilter,
			    IndicatorAppName = source.IndicatorAppName,
			    IndicatorViewName = source.IndicatorViewName,
			    IndicatorFilter = source.IndicatorFilter,
			};
		}
	}
}
