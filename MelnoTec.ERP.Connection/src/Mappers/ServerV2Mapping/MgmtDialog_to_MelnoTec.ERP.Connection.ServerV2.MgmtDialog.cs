/*
 * Converts a client-side MgmtDialog into the ServerV2 MgmtDialog, the reverse of MgmtDialogMapper1
 * over the same twenty-four members in a different order. A null source gives null. Scalars are
 * copied, while the change state, table, interface and each element of Fields and Actions go
 * through the supplied IMapper. Dialog fields are requested as the pair that
 * MgmtDialogFieldMapper1 declares.
 */
#region PUBLIC

#nullable enable
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "global::MelnoTec.ERP.Connection.MgmtDialog" to "MelnoTec.ERP.Connection.ServerV2.MgmtDialog"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtDialog), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtDialog))]
	internal class MgmtDialogMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDialog, MelnoTec.ERP.Connection.ServerV2.MgmtDialog>
	{
		protected override MelnoTec.ERP.Connection.ServerV2.MgmtDialog? Map(global::MelnoTec.ERP.Connection.MgmtDialog? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// Null in gives null out.
			if (source is null)
			{
				return null;
			}

			// Initializer assignments run in the order written, so Fields elements are mapped
			// before Actions elements; reordering changes only when each nested mapper call
			// happens. Null arrays stay null, empty arrays become new empty arrays, and ToArray
			// maps every element immediately.
			var result = new MelnoTec.ERP.Connection.ServerV2.MgmtDialog
			{
				Id = source.Id,
				State = mapper.Map<global::MelnoTec.ERP.Connection.MgmtChangeState, global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
				ApplicationId = source.ApplicationId,
				TableId = source.TableId,
				Table = mapper.Map<global::MelnoTec.ERP.Connection.MgmtTable, global::MelnoTec.ERP.Connection.ServerV2.MgmtTable>(source.Table),
				InterfaceId = source.InterfaceId,
				Interface = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterface, global::MelnoTec.ERP.Connection.ServerV2.MgmtInterface>(source.Interface),
				Name = source.Name,
				InternalName = source.InternalName,
				TableName = source.TableName,
				IsReadOnly = source.IsReadOnly,
				Title = source.Title,
				HelpText = source.HelpText,
				LayoutConfig = source.LayoutConfig,
				Script = source.Script,
				ShowSystemFields = source.ShowSystemFields,
				Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtDialogField, global::MelnoTec.ERP.Connection.ServerV2.MgmtDialogField>(a)).ToArray(),
				IconName = source.IconName,
				IsInternal = source.IsInternal,
				ExtendedConfiguration = source.ExtendedConfiguration,
				SingleEntityOnly = source.SingleEntityOnly,
				Timestamp = source.Timestamp,
				Actions = source.Actions?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtDialogAction, global::MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction>(a)).ToArray(),
				HasError = source.HasError,
			};

			return result;
		}
	}
}

#endregion
