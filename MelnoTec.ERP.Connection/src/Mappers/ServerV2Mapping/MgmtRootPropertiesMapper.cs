/*
 * Converts local MgmtRootProperties into ServerV2.MgmtRootProperties. State, CredRules and Menu go
 * through the shared IMapper, with Menu entries mapped from the IERPMenu interface to the concrete
 * ServerV2.ERPMenu. ScanTemplates is copied into a new array of the same elements.
 * ExtendedConfiguration and UserConfiguration are assigned as they are.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MgmtRootProperties"/> => <see cref="MelnoTec.ERP.Connection.ServerV2.MgmtRootProperties"/>"
	/// </summary>
	[GeneratedMapper(typeof(MgmtRootProperties), typeof(ServerV2.MgmtRootProperties))]
	internal class MgmtRootPropertiesMapper : TypeMapperBase<MgmtRootProperties, ServerV2.MgmtRootProperties>
	{
		protected override ServerV2.MgmtRootProperties Map(MgmtRootProperties source, IMapper mapper)
		{
			// Null in, null out.
			if (source == null) 
				return null;
			return new ServerV2.MgmtRootProperties() 
			{
				State = mapper.Map<MgmtChangeState, ServerV2.MgmtChangeState>(source.State),
				ScanTemplates = source.ScanTemplates?.Select(x => x).ToArray(),
				ExtendedConfiguration = source.ExtendedConfiguration,
				CredRules = source.CredRules?.Select(x => mapper.Map<ERPCredRule, ServerV2.ERPCredRule>(x)).ToArray(),
				UserConfiguration = source.UserConfiguration,
				Menu = source.Menu?.Select(x => mapper.Map<IERPMenu, ServerV2.ERPMenu>(x)).ToArray(),
			};
		}
	}
}
