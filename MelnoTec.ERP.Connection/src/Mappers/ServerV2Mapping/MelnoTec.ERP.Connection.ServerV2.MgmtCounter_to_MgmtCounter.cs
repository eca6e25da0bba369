/*
 * Converts a ServerV2 MgmtCounter into the client-side MgmtCounter. A null source gives null, the
 * change state goes through the supplied IMapper, and all other members, including StartValue and
 * NextValue, are copied unchanged. MgmtCounterMapper in this folder maps the other way over the
 * same nine members.
 */
#region PUBLIC

#nullable enable
namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "MelnoTec.ERP.Connection.ServerV2.MgmtCounter" to "global::MelnoTec.ERP.Connection.MgmtCounter"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtCounter), typeof(global::MelnoTec.ERP.Connection.MgmtCounter))]
	internal class MgmtCounterMapper1 : MelnoTec.Mapping.Abstractions.TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtCounter, global::MelnoTec.ERP.Connection.MgmtCounter>
	{
		protected override global::MelnoTec.ERP.Connection.MgmtCounter? Map(MelnoTec.ERP.Connection.ServerV2.MgmtCounter? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// A null source returns null instead of a counter with default values.
			if (source is null)
			{
				return null;
			}

			var result = new global::MelnoTec.ERP.Connection.MgmtCounter
			{
				// NextValue is copied as given; nothing here advances it or checks it against
				// StartValue.
				Name = source.Name,
				DisplayName = source.DisplayName,
				Mask = source.Mask,
				StartValue = source.StartValue,
				NextValue = source.NextValue,
				Timestamp = source.Timestamp,
				ApplicationId = source.ApplicationId,
				State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, global::MelnoTec.ERP.Connection.MgmtChangeState>(source.State),
				IsReadOnly = source.IsReadOnly,
			};

			return result;
		}
	}
}

#endregion
