/*
 * Handles menus typed as the IERPMenu interface. ERPMenuIERPMenuMapper serves server-to-interface
 * requests, such as the Menu array built by the root properties mapper. IERPMenuMapper maps any
 * IERPMenu back to a server menu. That back mapping copies names, id, icon, view and app names,
 * merge group and the hidden flag, converts the type enum and each group through the shared
 * mapper, and leaves Action and ActionParameter out.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

/// <summary>
/// Lets callers ask for the interface type; each menu is built as the concrete client menu through
/// the generated mapper.
/// </summary>
internal class ERPMenuIERPMenuMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPMenu, IERPMenu>
{
    /// <summary>
    /// There is no null check here, so a null source gets whatever the concrete-pair mapping
    /// returns for null.
    /// </summary>
    protected override IERPMenu Map(MelnoTec.ERP.Connection.ServerV2.ERPMenu source, IMapper mapper) => mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPMenu, Connection.ERPMenu>(source);
}

[GeneratedMapper(typeof(IERPMenu), typeof(MelnoTec.ERP.Connection.ServerV2.ERPMenu), IgnoredMembers = [nameof(Connection.ERPMenu.Action), nameof(Connection.ERPMenu.ActionParameter)])]
internal partial class IERPMenuMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.IERPMenu, global::MelnoTec.ERP.Connection.ServerV2.ERPMenu>
{
    protected override global::MelnoTec.ERP.Connection.ServerV2.ERPMenu Map(global::MelnoTec.ERP.Connection.IERPMenu source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        // A null interface menu maps to null before any group or type mapping runs.
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ServerV2.ERPMenu
        {
            // Groups are mapped from the client group interface to the server MenuGroup, and a
            // null group list stays null.
            Name = source.Name,
            TileName = source.TileName,
            ActionName = source.ActionName,
            Id = source.Id,
            Icon = source.Icon,
            MergeGroup = source.MergeGroup,
            ViewName = source.ViewName,
            AppName = source.AppName,
            Hidden = source.Hidden,
            Type = mapper.Map<global::MelnoTec.ERP.Connection.MenuConfigType, global::MelnoTec.ERP.Connection.ServerV2.MenuConfigType>(source.Type),
            Groups = source.Groups?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.IMenuGroup, global::MelnoTec.ERP.Connection.ServerV2.MenuGroup>(a)).ToArray(),
        };
    }
}
