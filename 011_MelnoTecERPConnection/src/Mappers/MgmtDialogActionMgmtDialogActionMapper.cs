namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a dialog action field by field into a new instance. Nothing is mapped through the
    /// mapper, so any reference-typed member, such as ExtendedConfiguration, stays shared with the
    /// source.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtDialogAction), typeof(global::MgmtDialogAction))]
    internal class MgmtDialogActionMgmtDialogActionMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtDialogAction, global::MgmtDialogAction>
    {
        protected override global::MgmtDialogAction Map(global::MgmtDialogAction source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null action maps to null, which keeps null entries in a dialog's Actions array at
            // their positions.
            if(source is null)
                return null;
            
            return new global::MgmtDialogAction()
            {
                State = source.State,
                Name = source.Name,
                DisplayName = source.DisplayName,
                IconName = source.IconName,
                ShowInToolbar = source.ShowInToolbar,
                ExportAction = source.ExportAction,
                ExportShowDialog = source.ExportShowDialog,
                CloseDialog = source.CloseDialog,
                Function = source.Function,
                SingleEntityOnly = source.SingleEntityOnly,
                AvailableExpression = source.AvailableExpression,
                ExtendedConfiguration = source.ExtendedConfiguration
            };
        }
    }
}
