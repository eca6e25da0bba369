/*
 * Converts a ServerV2 MgmtDialogFieldConfig into the client-side MgmtDialogFieldConfig. A null
 * source gives null, Key and Value are copied as they are, and Type is converted through the
 * supplied IMapper.
 */
#region PUBLIC

#nullable enable
namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig" to "global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig), typeof(global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig))]
	internal class MgmtDialogFieldConfigMapper1 : MelnoTec.Mapping.Abstractions.TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig, global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig>
	{
		protected override global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig? Map(MelnoTec.ERP.Connection.ServerV2.MgmtDialogFieldConfig? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// Returns null instead of an entry with default members.
			if (source is null)
			{
				return null;
			}

			var result = new global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig
			{
				// Value is copied without regard to Type; nothing here parses Value or checks it
				// against the ERPConfigType it is paired with.
				Key = source.Key,
				Value = source.Value,
				Type = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPConfigType, global::MelnoTec.ERP.Connection.ERPConfigType>(source.Type),
			};

			return result;
		}
	}
}

#endregion
