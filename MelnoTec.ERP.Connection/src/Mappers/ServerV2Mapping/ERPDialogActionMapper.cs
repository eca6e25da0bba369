/*
 * Maps ERPDialogAction in both directions between the Connection and ServerV2 types. Both mappers
 * return null for a null source and copy the same nine members by plain assignment: names, icon,
 * toolbar, export and close flags, the function, the single-entity flag and the extended
 * configuration. ERPDialogConfigMapper and ERPDialogConfigMapper1 call these mappers for each
 * entry of a dialog's Actions.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Connection to ServerV2 direction, used when a dialog configuration is sent back to the
    /// server.
    /// </summary>
    [GeneratedMapper(typeof(ERPDialogAction), typeof(ServerV2.ERPDialogAction))]
    internal class ERPDialogActionMapper1 : TypeMapperBase<ERPDialogAction, ServerV2.ERPDialogAction>
    {
        protected override ServerV2.ERPDialogAction Map(ERPDialogAction source, IMapper mapper)
        {
            if (source is null) return null;
            return new ServerV2.ERPDialogAction()
            {
                Name                   = source.Name,
                DisplayName            = source.DisplayName,
                IconName               = source.IconName,
                ShowInToolbar          = source.ShowInToolbar,
                ExportAction           = source.ExportAction,
                CloseDialog            = source.CloseDialog,
                Function               = source.Function,
                SingleEntityOnly       = source.SingleEntityOnly,
                ExtendedConfiguration  = source.ExtendedConfiguration
            };
        }
    }

    /// <summary>
    /// ServerV2 to Connection direction; it copies the same member list as ERPDialogActionMapper1,
    /// so both have to change together.
    /// </summary>
    [GeneratedMapper(typeof(ServerV2.ERPDialogAction), typeof(ERPDialogAction))]
    internal class ERPDialogActionMapper : TypeMapperBase<ServerV2.ERPDialogAction, ERPDialogAction>
    {
        protected override ERPDialogAction Map(ServerV2.ERPDialogAction source, IMapper mapper)
        {
            if (source is null) return null;
            return new ERPDialogAction()
            {
                Name                   = source.Name,
                DisplayName            = source.DisplayName,
                IconName               = source.IconName,
                ShowInToolbar          = source.ShowInToolbar,
                ExportAction           = source.ExportAction,
                CloseDialog            = source.CloseDialog,
                Function               = source.Function,
                SingleEntityOnly       = source.SingleEntityOnly,
                ExtendedConfiguration  = source.ExtendedConfiguration
            };
        }
    }
}
