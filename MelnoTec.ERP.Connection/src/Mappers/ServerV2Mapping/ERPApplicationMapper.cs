/*
 * Builds the Connection-side ERPApplication from a ServerV2 application. Map copies the scalar
 * members and maps the root view group through the supplied IMapper, then hands the half-built
 * result to AfterMapping. AfterMapping decides the menu: if the server sent at least one menu
 * entry, each one is mapped to ERPMenu; otherwise the menu is built from the source application by
 * MenuConverter. The mapper passed to Map is the same one AfterMapping uses for the menu entries.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Enthält handgeschriebene Mapping-Erweiterungen für Datenweitergabe an Client.
    /// </summary>
    [GeneratedMapper(typeof(ServerV2.ERPApplication), typeof(ERPApplication))]
    internal class ERPApplicationMapper : TypeMapperBase<ServerV2.ERPApplication, ERPApplication>
    {
        /// <summary>
        /// Handles post-Map actions.
        /// </summary>
        /// <param name="source">Backend ERP application configuration.</param>
        /// <param name="destination">Frontend ERP application configuration.</param>
        /// <param name="mapper">The mapper.</param>
        private void AfterMapping(ServerV2.ERPApplication source, ERPApplication destination, IMapper mapper)
        {
            var erpMenu = source.Menu;
            // A null menu and an empty one are treated alike: null?.Any() yields null and an empty
            // sequence yields false, and neither equals true, so both go to the fallback. For
            // example, Menu = new ERPMenu[0] ends up with the converted menu, not an empty array.
            if (erpMenu?.Any() == true)
            {
                // Each entry is mapped on its own, and ToArray takes a snapshot, so the
                // destination array does not share the source sequence.
                destination.Menu = erpMenu.Select(x => mapper.Map<ServerV2.ERPMenu, ERPMenu>(x)).ToArray();
            }
            else
            {
                // Fallback to root view group.
                destination.Menu = MenuConverter.ConvertMenu(source);
            }
        }

        /// <summary>
        /// Returns null for a null source; otherwise RootViewGroup is mapped through IMapper, while
        /// the other scalar and configuration members are assigned directly.
        /// </summary>
        protected override ERPApplication Map(ServerV2.ERPApplication source, IMapper mapper)
        {
            if (source is null) return null;
            var result = new ERPApplication()
            {
                Id = source.Id,
                Timestamp = source.Timestamp,
                Name = source.Name,
                DisplayName = source.DisplayName,
                RootViewGroup = mapper.Map<ServerV2.ERPViewGroup, ERPViewGroup>(source.RootViewGroup),
                ExtendedConfiguration = source.ExtendedConfiguration,
                UserConfiguration = source.UserConfiguration,
                Menu = source.Menu?.Select(a => mapper.Map<ServerV2.ERPMenu, IERPMenu>(a)).ToArray()
            };

            // Runs after the object initializer, because AfterMapping needs both the source and
            // the finished result; the menu the caller receives is the one chosen there.
            AfterMapping(source, result, mapper);
            return result;
        }
    }
}
