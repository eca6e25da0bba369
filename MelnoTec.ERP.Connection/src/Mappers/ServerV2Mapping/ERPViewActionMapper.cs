/*
 * Converts a server view action into the client view action. Most members are copied directly. The
 * action type enum and the export and barcode configurations go through the shared mapper with
 * their server-to-client type pairs, so their conversion is decided by the mappings registered for
 * those pairs. The root properties mapper requests this pair for every item in RootActions.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPViewAction), typeof(Connection.ERPViewAction))]
internal partial class ERPViewActionMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPViewAction, global::MelnoTec.ERP.Connection.ERPViewAction>
{
    protected override global::MelnoTec.ERP.Connection.ERPViewAction Map(global::MelnoTec.ERP.Connection.ServerV2.ERPViewAction source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ERPViewAction
        {
            // ActionType, ExportConfig and BarcodeConfig are passed to mapper.Map without a null
            // check here, so how a null export or barcode configuration ends up depends on the
            // mapping for that pair. The other members, flags and display texts included, are
            // plain assignments of the server values.
            DialogRef = source.DialogRef,
            ActionType = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPActionType, global::MelnoTec.ERP.Connection.ERPActionType>(source.ActionType),
            ActionName = source.ActionName,
            ActionParameter = source.ActionParameter,
            ActionCompatiblity = source.ActionCompatiblity,
            SourceId = source.SourceId,
            SourceName = source.SourceName,
            DisplayName = source.DisplayName,
            ExportConfig = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPExportConfig, global::MelnoTec.ERP.Connection.ERPExportConfig>(source.ExportConfig),
            BarcodeConfig = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPBarcodeConfig, global::MelnoTec.ERP.Connection.ERPBarcodeConfig>(source.BarcodeConfig),
            ConditionField = source.ConditionField,
            VisibleField = source.VisibleField,
            ContextMenuDisplayName = source.ContextMenuDisplayName,
            DialogAction = source.DialogAction,
            ShowDialogOnAction = source.ShowDialogOnAction,
            IconName = source.IconName,
            ShowInToolbar = source.ShowInToolbar,
            ShowInContextMenu = source.ShowInContextMenu,
            UseWholeView = source.UseWholeView,
            IsDefault = source.IsDefault,
            GroupName = source.GroupName,
            SingleEntityOnly = source.SingleEntityOnly,
            ExtendedConfiguration = source.ExtendedConfiguration,
        };
    }
}
