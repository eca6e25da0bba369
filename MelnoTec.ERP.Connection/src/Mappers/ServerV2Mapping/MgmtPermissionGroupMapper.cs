/*
 * Converts a local MgmtPermissionGroup into a ServerV2.MgmtPermissionGroup. Rules, Objects and
 * State go through the shared IMapper per element. The scalar fields are copied. TableColumns is
 * copied into a new array holding the same elements, so the two groups never share one array
 * instance.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MgmtPermissionGroup"/> => <see cref="MelnoTec.ERP.Connection.ServerV2.MgmtPermissionGroup"/>"
	/// </summary>
	[GeneratedMapper(typeof(MgmtPermissionGroup), typeof(ServerV2.MgmtPermissionGroup))]
	internal class MgmtPermissionGroupMapper : TypeMapperBase<MgmtPermissionGroup, ServerV2.MgmtPermissionGroup>
	{
		protected override ServerV2.MgmtPermissionGroup Map(MgmtPermissionGroup source, IMapper mapper)
		{
			// A null group maps to null.
			if (source == null) 
				return null;
			// A null collection stays null on the result, and an empty one becomes an empty array.
			return new ServerV2.MgmtPermissionGroup() 
			{
				Id = source.Id,
				Name = source.Name,
				DisplayName = source.DisplayName,
				Description = source.Description,
				Rules = source.Rules?.Select(x => mapper.Map<MgmtPermissionRule, ServerV2.MgmtPermissionRule>(x)).ToArray(),
				TableId = source.TableId,
				TableColumns = source.TableColumns?.Select(x => x).ToArray(),
				Objects = source.Objects?.Select(x => mapper.Map<ERPCredObject, ServerV2.ERPCredObject>(x)).ToArray(),
				State = mapper.Map<MgmtChangeState, ServerV2.MgmtChangeState>(source.State),
			};
		}
	}
}
