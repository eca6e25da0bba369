/*
 * Converts menu groups and menu items between the ServerV2 types and this library's types, in both
 * directions. The ServerV2-to-local direction targets the interfaces IMenuGroup and IMenuItem, and
 * two small adapter mappers serve those requests by delegating to the mappers for the concrete
 * MenuGroup and MenuItem classes. The reverse direction reads straight from the interfaces. A
 * group's Items are mapped one by one through the shared IMapper into a new array, so group
 * mapping depends on the item mappers being available from that same IMapper.
 */
using System.Linq;
using MelnoTec.Mapping.Abstractions;

#nullable enable

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

/// <summary>
/// Carries no GeneratedMapper attribute and maps to IMenuGroup by asking the IMapper for the
/// concrete MenuGroup mapping. The result is therefore a MenuGroup object typed as the interface,
/// and the source, null included, is forwarded unchanged.
/// </summary>
internal class MenuGroupMapperIMenuGroupMapper
    : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MenuGroup, IMenuGroup>
{
    protected override IMenuGroup? Map(MelnoTec.ERP.Connection.ServerV2.MenuGroup? source, IMapper mapper)
    {
        return mapper.Map<MelnoTec.ERP.Connection.ServerV2.MenuGroup, MenuGroup>(source);
    }
}

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MenuGroup), typeof(MenuGroup))]
internal class MenuGroupMapper
    : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MenuGroup, MenuGroup>
{
    /// <summary>
    /// Left empty, but Map still calls it after the member copy, so steps specific to this type can
    /// be added here.
    /// </summary>
    private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.MenuGroup source, MenuGroup destination, IMapper mapper)
    {
    }

    protected override MenuGroup? Map(MelnoTec.ERP.Connection.ServerV2.MenuGroup? source, IMapper mapper)
    {
        if (source is null)
            return null;

        // Items are requested as IMenuItem, the pair that MenuItemIMenuItemMapper handles, which
        // in turn produces a concrete MenuItem for each entry; a null Items array stays null and
        // an empty one gives an empty array.
        var destination = new MenuGroup
        {
            Name = source.Name,
            MergeName = source.MergeName,
            Items = source.Items?.Select(a => mapper.Map<MelnoTec.ERP.Connection.ServerV2.MenuItem, IMenuItem>(a)).ToArray(),
        };
        AfterMapping(source, destination, mapper);
        return destination;
    }
}

[GeneratedMapper(typeof(IMenuGroup), typeof(MelnoTec.ERP.Connection.ServerV2.MenuGroup))]
internal class IMenuGroupMapper
    : TypeMapperBase<IMenuGroup, MelnoTec.ERP.Connection.ServerV2.MenuGroup>
{
    private void AfterMapping(IMenuGroup source, MelnoTec.ERP.Connection.ServerV2.MenuGroup destination, IMapper mapper)
    {
    }

    protected override MelnoTec.ERP.Connection.ServerV2.MenuGroup? Map(IMenuGroup? source, IMapper mapper)
    {
        if (source is null)
            return null;

        // Each IMenuItem is mapped to the ServerV2 MenuItem, the pair that IMenuItemMapper
        // handles; a null Items array stays null.
        var destination = new MelnoTec.ERP.Connection.ServerV2.MenuGroup
        {
            Name = source.Name,
            MergeName = source.MergeName,
            Items = source.Items?.Select(a => mapper.Map<IMenuItem, MelnoTec.ERP.Connection.ServerV2.MenuItem>(a)).ToArray(),
        };
        AfterMapping(source, destination, mapper);
        return destination;
    }
}

/// <summary>
/// The item counterpart of MenuGroupMapperIMenuGroupMapper: it produces IMenuItem by delegating to
/// the concrete MenuItem mapping and passes the source through unchanged.
/// </summary>
internal class MenuItemIMenuItemMapper
    : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MenuItem, IMenuItem>
{
    protected override IMenuItem? Map(MelnoTec.ERP.Connection.ServerV2.MenuItem? source, IMapper mapper)
    {
        return mapper.Map<MelnoTec.ERP.Connection.ServerV2.MenuItem, MenuItem>(source);
    }
}

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MenuItem), typeof(MenuItem))]
internal class MenuItemMapper
    : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MenuItem, MenuItem>
{
    protected override MenuItem? Map(MelnoTec.ERP.Connection.ServerV2.MenuItem? source, IMapper mapper)
    {
        if (source is null)
            return null;

        // These fourteen members are copied as is, with no nested mapping. IMenuItemMapper copies
        // the same fourteen back, so a member added to the menu item types needs an entry in both
        // lists.
        return new MenuItem
        {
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

[GeneratedMapper(typeof(IMenuItem), typeof(MelnoTec.ERP.Connection.ServerV2.MenuItem))]
internal class IMenuItemMapper
    : TypeMapperBase<IMenuItem, MelnoTec.ERP.Connection.ServerV2.MenuItem>
{
    protected override MelnoTec.ERP.Connection.ServerV2.MenuItem? Map(IMenuItem? source, IMapper mapper)
    {
        if (source is null)
            return null;

        // The reverse of MenuItemMapper, reading the same fourteen members from the interface in a
        // different order.
        return new MelnoTec.ERP.Connection.ServerV2.MenuItem
        {
            Id = source.Id,
            Name = source.Name,
            Icon = source.Icon,
            AppId = source.AppId,
            AppName = source.AppName,
            ViewName = source.ViewName,
            ViewAction = source.ViewAction,
            ViewActionParameter = source.ViewActionParameter,
            SelectEntites = source.SelectEntites,
            SelectionFilter = source.SelectionFilter,
            IndicatorAppName = source.IndicatorAppName,
            IndicatorViewName = source.IndicatorViewName,
            IndicatorFilter = source.IndicatorFilter,
            IsFavourite = source.IsFavourite,
        };
    }
}
