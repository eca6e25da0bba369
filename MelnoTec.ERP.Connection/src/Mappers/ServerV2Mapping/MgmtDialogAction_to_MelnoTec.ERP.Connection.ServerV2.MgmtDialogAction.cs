/*
 * Converts a client-side MgmtDialogAction into the ServerV2 MgmtDialogAction, the reverse of
 * MgmtDialogActionMapper1 over the same twelve members. A null source gives null. State goes
 * through the supplied IMapper, and every other member, including the Function name and the
 * AvailableExpression text, is copied unchanged.
 */
#region PUBLIC

#nullable enable
namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "global::MelnoTec.ERP.Connection.MgmtDialogAction" to "MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtDialogAction), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction))]
	internal class MgmtDialogActionMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDialogAction, MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction>
	{
		protected override MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction? Map(global::MelnoTec.ERP.Connection.MgmtDialogAction? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// Null in gives null out, instead of an action with default flags.
			if (source is null)
			{
				return null;
			}

			// Adding a member to the action types needs a line here and one in
			// MgmtDialogActionMapper1. Each names its members explicitly, so a member left out
			// keeps its default in the new object.
			var result = new MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction
			{
				State = mapper.Map<global::MelnoTec.ERP.Connection.MgmtChangeState, global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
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
				ExtendedConfiguration = source.ExtendedConfiguration,
			};

			return result;
		}
	}
}

#endregion
