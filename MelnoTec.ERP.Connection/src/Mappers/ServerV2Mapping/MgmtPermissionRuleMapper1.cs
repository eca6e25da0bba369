/*
 * Copies a ServerV2.MgmtPermissionRule into a new local MgmtPermissionRule, taking Permission,
 * Deny and Condition unchanged. It does no nested mapping, so the IMapper argument goes unused.
 */
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MelnoTec.ERP.Connection.ServerV2.MgmtPermissionRule"/> => <see cref="MgmtPermissionRule"/>"
	/// </summary>
	[GeneratedMapper(typeof(ServerV2.MgmtPermissionRule), typeof(MgmtPermissionRule))]
	internal class MgmtPermissionRuleMapper1 : TypeMapperBase<ServerV2.MgmtPermissionRule, MgmtPermissionRule>
	{
		protected override MgmtPermissionRule Map(ServerV2.MgmtPermissionRule source, IMapper mapper)
		{
			// A null rule yields null instead of a rule with default fields.
			if (source == null) 
				return null;
			return new MgmtPermissionRule() 
			{
				Permission = source.Permission,
				Deny = source.Deny,
				Condition = source.Condition,
			};
		}
	}
}
