/*
 * Converts a server menu entry into the client menu by copying its scalar properties and handing
 * nested values to the shared mapper. Each menu group is mapped to the client group interface, and
 * the menu type enum is mapped to its client counterpart. The root properties mapper and the
 * interface adapter for IERPMenu both request this server-to-client menu pair.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPMenu), typeof(Connection.ERPMenu))]
internal partial class ERPMenuMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPMenu, global::MelnoTec.ERP.Connection.ERPMenu>
{
    protected override global::MelnoTec.ERP.Connection.ERPMenu Map(global::MelnoTec.ERP.Connection.ServerV2.ERPMenu source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ERPMenu
        {
            // Groups stays null when the source has no group array, while an empty source array
            // gives a new empty array.
            Id = source.Id,
            Name = source.Name,
            TileName = source.TileName,
            ActionName = source.ActionName,
            Icon = source.Icon,
            IndicatorAppName = source.IndicatorAppName,
            IndicatorViewName = source.IndicatorViewName,
            IndicatorFilter = source.IndicatorFilter,
            Groups = source.Groups?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MenuGroup, global::MelnoTec.ERP.Connection.IMenuGroup>(a)).ToArray(),
            MergeGroup = source.MergeGroup,
            ViewName = source.ViewName,
            AppName = source.AppName,
            Hidden = source.Hidden,
            Type = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MenuConfigType, global::MelnoTec.ERP.Connection.MenuConfigType>(source.Type),
        };
    }
}
