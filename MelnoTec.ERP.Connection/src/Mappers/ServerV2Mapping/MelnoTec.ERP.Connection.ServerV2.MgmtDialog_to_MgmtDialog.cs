/*
 * Converts a ServerV2 MgmtDialog into the client-side MgmtDialog. A null source gives null.
 * Otherwise a new object copies the scalar members and passes the change state, the nested table
 * and interface, and each element of the Fields and Actions arrays through the supplied IMapper.
 * MgmtDialogFieldMapper and MgmtDialogActionMapper1 in this folder declare the field and action
 * element pairs.
 */
#region PUBLIC

#nullable enable
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "MelnoTec.ERP.Connection.ServerV2.MgmtDialog" to "global::MelnoTec.ERP.Connection.MgmtDialog"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtDialog), typeof(global::MelnoTec.ERP.Connection.MgmtDialog))]
	internal class MgmtDialogMapper1 : MelnoTec.Mapping.Abstractions.TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtDialog, global::MelnoTec.ERP.Connection.MgmtDialog>
	{
		protected override global::MelnoTec.ERP.Connection.MgmtDialog? Map(MelnoTec.ERP.Connection.ServerV2.MgmtDialog? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// Null in gives null out.
			if (source is null)
			{
				return null;
			}

			// TableId and InterfaceId are copied alongside the mapped Table and Interface objects,
			// and nothing here checks that the ids and objects agree. Fields and Actions keep null
			// as null, turn an empty array into a new empty array, and map every element at once
			// through ToArray.
			var result = new global::MelnoTec.ERP.Connection.MgmtDialog
			{
				Id = source.Id,
				State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, global::MelnoTec.ERP.Connection.MgmtChangeState>(source.State),
				IsInternal = source.IsInternal,
				Timestamp = source.Timestamp,
				ApplicationId = source.ApplicationId,
				TableId = source.TableId,
				Table = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtTable, global::MelnoTec.ERP.Connection.MgmtTable>(source.Table),
				InterfaceId = source.InterfaceId,
				Interface = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtInterface, global::MelnoTec.ERP.Connection.MgmtInterface>(source.Interface),
				Name = source.Name,
				InternalName = source.InternalName,
				TableName = source.TableName,
				IsReadOnly = source.IsReadOnly,
				Title = source.Title,
				HelpText = source.HelpText,
				LayoutConfig = source.LayoutConfig,
				Script = source.Script,
				ShowSystemFields = source.ShowSystemFields,
				Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtDialogField, global::MelnoTec.ERP.Connection.MgmtDialogField>(a)).ToArray(),
				Actions = source.Actions?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtDialogAction, global::MelnoTec.ERP.Connection.MgmtDialogAction>(a)).ToArray(),
				IconName = source.IconName,
				ExtendedConfiguration = source.ExtendedConfiguration,
				SingleEntityOnly = source.SingleEntityOnly,
				HasError = source.HasError,
			};

			return result;
		}
	}
}

#endregion
