/*
 * Copies a local MgmtPermissionRule into a new ServerV2.MgmtPermissionRule, taking Permission,
 * Deny and Condition unchanged. It does no nested mapping, so the IMapper argument goes unused.
 */
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MgmtPermissionRule"/> => <see cref="MelnoTec.ERP.Connection.ServerV2.MgmtPermissionRule"/>"
	/// </summary>
	[GeneratedMapper(typeof(MgmtPermissionRule), typeof(ServerV2.MgmtPermissionRule))]
	internal class MgmtPermissionRuleMapper : TypeMapperBase<MgmtPermissionRule, ServerV2.MgmtPermissionRule>
	{
		protected override ServerV2.MgmtPermissionRule Map(MgmtPermissionRule source, IMapper mapper)
		{
			// A null rule yields null instead of a rule with default fields.
			if (source == null) 
				return null;
			return new ServerV2.MgmtPermissionRule() 
			{
				Permission = source.Permission,
				Deny = source.Deny,
				Condition = source.Condition,
			};
		}
	}
}
