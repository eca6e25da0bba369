/*
 * Converts a client-side MgmtDMSPermissionConfig into the ServerV2 MgmtDMSPermissionConfig. A null
 * source gives null. Otherwise a new object copies Id, Entity and ExtendedConfiguration directly,
 * and passes the entity type, the change state and every credential in the three credential arrays
 * through the supplied IMapper.
 */
#region PUBLIC

#nullable enable
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	///<summary>
	/// Mapper from type "global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig" to "MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig"
	///</summary>
	[MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig))]
	internal class MgmtDMSPermissionConfigMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig, MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig>
	{
		protected override MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig? Map(global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig? source, MelnoTec.Mapping.Abstractions.IMapper mapper)
		{
			// Null in gives null out, so an absent permission config stays absent rather than
			// becoming one with default members.
			if (source is null)
			{
				return null;
			}

			// Allow, Deny and Inheritable use ?., so a null array stays null and an empty one
			// becomes a new empty array. ToArray runs the Select at once, so each credential is
			// mapped here; a two-element Deny array yields two mapper calls.
			var result = new MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig
			{
				Id = source.Id,
				EntityType = mapper.Map<global::MelnoTec.ERP.Connection.MgmtDMSConfigEntityType, global::MelnoTec.ERP.Connection.ServerV2.MgmtDMSConfigEntityType>(source.EntityType),
				Entity = source.Entity,
				Allow = source.Allow?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.DMSCredential, global::MelnoTec.ERP.Connection.ServerV2.DMSCredential>(a)).ToArray(),
				Deny = source.Deny?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.DMSCredential, global::MelnoTec.ERP.Connection.ServerV2.DMSCredential>(a)).ToArray(),
				Inheritable = source.Inheritable?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.DMSCredential, global::MelnoTec.ERP.Connection.ServerV2.DMSCredential>(a)).ToArray(),
				ExtendedConfiguration = source.ExtendedConfiguration,
				State = mapper.Map<global::MelnoTec.ERP.Connection.MgmtChangeState, global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
			};

			return result;
		}
	}
}

#endregion
