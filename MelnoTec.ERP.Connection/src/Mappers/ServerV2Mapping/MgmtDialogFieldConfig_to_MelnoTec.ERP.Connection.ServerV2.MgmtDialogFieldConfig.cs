/*
 * Converts a client-side MgmtDialogFieldConfig into the ServerV2 MgmtDialogFieldConfig, the
 * reverse of MgmtDialogFieldConfigMapper1. A null source gives null, Key and Value are copied, and
 * Type is converted through the supplied IMapper.
 */
#region PUBLIC

#nullable enable
namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig" to "MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig))]
	internal class MgmtDialogFieldConfigMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig, MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig>
	{
		protected override MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig? Map(global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// Null returns null rather than an entry with default members.
			if (source is null)
			{
				return null;
			}

			// Key and Value are carried over untouched; only the ERPConfigType goes through the
			// mapper.
			var result = new MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig
			{
				Key = source.Key,
				Value = source.Value,
				Type = mapper.Map<global::MelnoTec.ERP.Connection.ERPConfigType, global::MelnoTec.ERP.Connection.ServerV2.ERPConfigType>(source.Type),
			};

			return result;
		}
	}
}

#endregion
