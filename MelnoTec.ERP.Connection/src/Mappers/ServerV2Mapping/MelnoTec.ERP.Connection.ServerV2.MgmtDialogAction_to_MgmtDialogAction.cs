/*
 * Converts a ServerV2 MgmtDialogAction into the client-side MgmtDialogAction, returning null for a
 * null source. Only State passes through the supplied IMapper. The toolbar and export flags, the
 * Function name, AvailableExpression and ExtendedConfiguration are copied unchanged, so expression
 * text reaches the client object as it stands in source.
 */
#region PUBLIC

#nullable enable
namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction" to "global::MelnoTec.ERP.Connection.MgmtDialogAction"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction), typeof(global::MelnoTec.ERP.Connection.MgmtDialogAction))]
	internal class MgmtDialogActionMapper1 : MelnoTec.Mapping.Abstractions.TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction, global::MelnoTec.ERP.Connection.MgmtDialogAction>
	{
		protected override global::MelnoTec.ERP.Connection.MgmtDialogAction? Map(MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// Null in gives null out rather than an action with default flags.
			if (source is null)
			{
				return null;
			}

			var result = new global::MelnoTec.ERP.Connection.MgmtDialogAction
			{
				// State is the only member converted through the mapper; MgmtDialogActionMapper
				// sets the same twelve members in the reverse direction.
				State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, global::MelnoTec.ERP.Connection.MgmtChangeState>(source.State),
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
