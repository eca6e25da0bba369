/*
 * Builds a new MgmtViewAction from an existing one by assigning each property of the source to the
 * new object. No nested object or collection goes through the mapper here, and the IMapper
 * argument is not used.
 */
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Marks this class as the mapper from MgmtViewAction to MgmtViewAction.
    /// </summary>
    [GeneratedMapper(typeof(MgmtViewAction), typeof(MgmtViewAction))]
    internal class MgmtViewActionMgmtViewActionMapper : TypeMapperBase<MgmtViewAction, MgmtViewAction>
    {
        /// <summary>
        /// Returns null for a null source. Otherwise every listed property is assigned directly
        /// from the source, including ExtendedConfiguration, Condition and AvailableExpression.
        /// </summary>
        protected override MgmtViewAction Map(MgmtViewAction source, IMapper mapper)
            => source == null
            ? null
            : new MgmtViewAction
            {
                ActionType = source.ActionType,
                ActionName = source.ActionName,
                ActionParameter = source.ActionParameter,
                DisplayName = source.DisplayName,
                PermissionName = source.PermissionName,
                ExportType = source.ExportType,
                DialogId = source.DialogId,
                DialogAction = source.DialogAction,
                ContextMenuDisplayName = source.ContextMenuDisplayName,
                IconName = source.IconName,
                ShowInToolbar = source.ShowInToolbar,
                AvailableExpression = source.AvailableExpression,
                ShowInContextMenu = source.ShowInContextMenu,
                UseWholeView = source.UseWholeView,
                Condition = source.Condition,
                IsDefault = source.IsDefault,
                GroupName = source.GroupName,
                ExtendedConfiguration = source.ExtendedConfiguration,
                State = source.State,
            };
    }
}
