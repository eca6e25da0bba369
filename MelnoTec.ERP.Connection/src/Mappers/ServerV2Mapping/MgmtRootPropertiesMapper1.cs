/*
 * Converts ServerV2.MgmtRootProperties back into local MgmtRootProperties. State, CredRules and
 * Menu go through the shared IMapper, with each ServerV2.ERPMenu requested as IERPMenu, so Menu
 * holds interface-typed entries. ScanTemplates becomes a new array of the same elements. The two
 * configuration values pass through unchanged.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MelnoTec.ERP.Connection.ServerV2.MgmtRootProperties"/> => <see cref="MgmtRootProperties"/>"
	/// </summary>
	[GeneratedMapper(typeof(ServerV2.MgmtRootProperties), typeof(MgmtRootProperties))]
	internal class MgmtRootPropertiesMapper1 : TypeMapperBase<ServerV2.MgmtRootProperties, MgmtRootProperties>
	{
		protected override MgmtRootProperties Map(ServerV2.MgmtRootProperties source, IMapper mapper)
		{
			// Null in, null out.
			if (source == null) 
				return null;
			return new MgmtRootProperties() 
			{
				State = mapper.Map<ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
				ScanTemplates = source.ScanTemplates?.Select(x => x).ToArray(),
				ExtendedConfiguration = source.ExtendedConfiguration,
				CredRules = source.CredRules?.Select(x => mapper.Map<ServerV2.ERPCredRule, ERPCredRule>(x)).ToArray(),
				UserConfiguration = source.UserConfiguration,
				Menu = source.Menu?.Select(x => mapper.Map<ServerV2.ERPMenu, IERPMenu>(x)).ToArray(),
			};
		}
	}
}
