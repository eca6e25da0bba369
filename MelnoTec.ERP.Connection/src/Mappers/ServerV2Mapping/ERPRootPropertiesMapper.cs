/*
 * Builds the client root properties from the server ones in two passes. Map copies extended and
 * user configuration as they are and maps root actions, import tables and menus element by element
 * through the shared mapper. Then AfterMapping assigns Menu in both of its branches, so the menu
 * array built in Map never reaches the caller.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPRootProperties), typeof(Connection.ERPRootProperties))]
internal partial class ERPRootPropertiesMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPRootProperties, global::MelnoTec.ERP.Connection.ERPRootProperties>
{
    // Manual Mapping:
    private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.ERPRootProperties source, Connection.ERPRootProperties destination, IMapper mapper)
    {
        // A non-empty server menu list is mapped item by item; a null or empty list falls back to
        // building menus from the root properties.
        if (source.Menu != null && source.Menu.Any())
        {
            // Each item is requested as the concrete client menu type, whereas the first pass in
            // Map asked for the IERPMenu interface.
            destination.Menu = source.Menu.Select(m => mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPMenu, Connection.ERPMenu>(m)).ToArray();
        }
        else
        {
            // The fallback result replaces whatever the generated mapping put into Menu.
            destination.Menu = MenuConverter.ConvertMenu(source);
        }
    }

    protected override global::MelnoTec.ERP.Connection.ERPRootProperties Map(global::MelnoTec.ERP.Connection.ServerV2.ERPRootProperties source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        // A null source returns null before AfterMapping runs, so the menu fallback is never
        // handed a null root.
        if (source is null)
            return null;

        var result = new global::MelnoTec.ERP.Connection.ERPRootProperties
        {
            // ExtendedConfiguration and UserConfiguration are copied by plain assignment without
            // the mapper, unlike the three array members, which get new arrays or stay null.
            ExtendedConfiguration = source.ExtendedConfiguration,
            RootActions = source.RootActions?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPViewAction, global::MelnoTec.ERP.Connection.ERPViewAction>(a)).ToArray(),
            ImportConfiguration = source.ImportConfiguration?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.TableWithImportConfig, global::MelnoTec.ERP.Connection.TableWithImportConfig>(a)).ToArray(),
            UserConfiguration = source.UserConfiguration,
            Menu = source.Menu?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPMenu, global::MelnoTec.ERP.Connection.IERPMenu>(a)).ToArray(),
        };
        // AfterMapping needs the constructed result because it writes into it. Its Menu assignment
        // replaces the initializer's in every case, so changes to menu mapping belong there.
        AfterMapping(source, result, mapper);
        return result;
    }
}
