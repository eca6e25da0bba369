/*
 * Converts a client-side MgmtCounter into the ServerV2 MgmtCounter, the reverse of
 * MgmtCounterMapper1. A null source gives null, State is converted through the supplied IMapper,
 * and the other eight members, including Mask and both counter values, are copied unchanged.
 */
#region PUBLIC

#nullable enable
namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "global::MelnoTec.ERP.Connection.MgmtCounter" to "MelnoTec.ERP.Connection.ServerV2.MgmtCounter"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtCounter), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtCounter))]
	internal class MgmtCounterMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtCounter, MelnoTec.ERP.Connection.ServerV2.MgmtCounter>
	{
		protected override MelnoTec.ERP.Connection.ServerV2.MgmtCounter? Map(global::MelnoTec.ERP.Connection.MgmtCounter? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// Null returns null, so an absent counter does not turn into one with default values.
			if (source is null)
			{
				return null;
			}

			// Timestamp is copied as given, not refreshed, so the ServerV2 object carries the
			// client object's value.
			var result = new MelnoTec.ERP.Connection.ServerV2.MgmtCounter
			{
				Name = source.Name,
				DisplayName = source.DisplayName,
				Mask = source.Mask,
				StartValue = source.StartValue,
				NextValue = source.NextValue,
				ApplicationId = source.ApplicationId,
				Timestamp = source.Timestamp,
				State = mapper.Map<global::MelnoTec.ERP.Connection.MgmtChangeState, global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
				IsReadOnly = source.IsReadOnly,
			};

			return result;
		}
	}
}

#endregion
