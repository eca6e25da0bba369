/*
 * Copies a MgmtDialogAction into a new instance of the same type, assigning each listed property,
 * from State through ExtendedConfiguration, directly from the source. The attribute names
 * MgmtDialogAction as both source and target type, so this mapper yields a duplicate rather than a
 * conversion to another type.
 */
namespace MelnoTec.ERP.Connection.Mappers
{
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtDialogAction), typeof(global::MelnoTec.ERP.Connection.MgmtDialogAction))]
    internal class MgmtDialogActionMgmtDialogActionMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDialogAction, global::MelnoTec.ERP.Connection.MgmtDialogAction>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtDialogAction Map(global::MelnoTec.ERP.Connection.MgmtDialogAction source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // Null input maps to null, and no empty action object is created.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtDialogAction()
            {
                // Values are assigned exactly as read, including AvailableExpression and
                // ExtendedConfiguration, with no evaluation or validation on the way.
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
