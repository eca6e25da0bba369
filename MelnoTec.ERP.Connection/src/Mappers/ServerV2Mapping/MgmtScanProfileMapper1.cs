/*
 * Converts a ServerV2.MgmtScanProfile back into a local MgmtScanProfile, the reverse of
 * MgmtScanProfileMapper. Flags and texts are copied, and State goes through the shared IMapper.
 * Configs and FieldAssignment entries are mapped one by one for the pairs that
 * MgmtScanConfigMapper1 and MgmtScanProfileFieldAssignmentMapper1 declare.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MelnoTec.ERP.Connection.ServerV2.MgmtScanProfile"/> => <see cref="MgmtScanProfile"/>"
	/// </summary>
	[GeneratedMapper(typeof(ServerV2.MgmtScanProfile), typeof(MgmtScanProfile))]
	internal class MgmtScanProfileMapper1 : TypeMapperBase<ServerV2.MgmtScanProfile, MgmtScanProfile>
	{
		protected override MgmtScanProfile Map(ServerV2.MgmtScanProfile source, IMapper mapper)
		{
			// A null profile yields null.
			if (source == null) 
				return null;
			// A null Configs or FieldAssignment stays null on the result, and an empty one becomes
			// an empty array.
			return new MgmtScanProfile() 
			{
				Id = source.Id,
				TableId = source.TableId,
				Name = source.Name,
				DisplayName = source.DisplayName,
				Description = source.Description,
				AddToExistingEntry = source.AddToExistingEntry,
				DoOCR = source.DoOCR,
				IsBarcodeProfile = source.IsBarcodeProfile,
				IsDirectProfile = source.IsDirectProfile,
				Configs = source.Configs?.Select(x => mapper.Map<ServerV2.MgmtScanConfig, MgmtScanConfig>(x)).ToArray(),
				State = mapper.Map<ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
				IsReadOnly = source.IsReadOnly,
				ExtendedConfiguration = source.ExtendedConfiguration,
				FieldAssignment = source.FieldAssignment?.Select(x => mapper.Map<ServerV2.MgmtScanProfileFieldAssignment, MgmtScanProfileFieldAssignment>(x)).ToArray(),
			};
		}
	}
}
