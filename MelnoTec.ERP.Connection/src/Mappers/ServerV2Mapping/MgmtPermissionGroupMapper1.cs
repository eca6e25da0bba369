/*
 * Converts a ServerV2.MgmtPermissionGroup back into a local MgmtPermissionGroup, mirroring
 * MgmtPermissionGroupMapper field for field. Rules, ERPCredObject entries and State go through the
 * shared IMapper in the reverse direction. TableColumns is rebuilt as a new array of the same
 * elements.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MelnoTec.ERP.Connection.ServerV2.MgmtPermissionGroup"/> => <see cref="MgmtPermissionGroup"/>"
	/// </summary>
	[GeneratedMapper(typeof(ServerV2.MgmtPermissionGroup), typeof(MgmtPermissionGroup))]
	internal class MgmtPermissionGroupMapper1 : TypeMapperBase<ServerV2.MgmtPermissionGroup, MgmtPermissionGroup>
	{
		protected override MgmtPermissionGroup Map(ServerV2.MgmtPermissionGroup source, IMapper mapper)
		{
			// A null group maps to null.
			if (source == null) 
				return null;
			// A null collection on the source stays null on the result, and an empty one becomes
			// an empty array.
			return new MgmtPermissionGroup() 
			{
				Id = source.Id,
				Name = source.Name,
				DisplayName = source.DisplayName,
				Description = source.Description,
				Rules = source.Rules?.Select(x => mapper.Map<ServerV2.MgmtPermissionRule, MgmtPermissionRule>(x)).ToArray(),
				TableId = source.TableId,
				TableColumns = source.TableColumns?.Select(x => x).ToArray(),
				Objects = source.Objects?.Select(x => mapper.Map<ServerV2.ERPCredObject, ERPCredObject>(x)).ToArray(),
				State = mapper.Map<ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
			};
		}
	}
}
