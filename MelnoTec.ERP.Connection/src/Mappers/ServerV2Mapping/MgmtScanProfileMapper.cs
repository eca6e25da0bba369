/*
 * Converts a local MgmtScanProfile into a ServerV2.MgmtScanProfile. Flags and texts are copied,
 * and State goes through the shared IMapper. The Configs and FieldAssignment lists are mapped
 * element by element through the same IMapper. It requests the type pairs that
 * MgmtScanConfigMapper and MgmtScanProfileFieldAssignmentMapper declare.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MgmtScanProfile"/> => <see cref="MelnoTec.ERP.Connection.ServerV2.MgmtScanProfile"/>"
	/// </summary>
	[GeneratedMapper(typeof(MgmtScanProfile), typeof(ServerV2.MgmtScanProfile))]
	internal class MgmtScanProfileMapper : TypeMapperBase<MgmtScanProfile, ServerV2.MgmtScanProfile>
	{
		protected override ServerV2.MgmtScanProfile Map(MgmtScanProfile source, IMapper mapper)
		{
			// A null profile yields null.
			if (source == null) 
				return null;
			// A null Configs or FieldAssignment stays null on the result, and an empty one becomes
			// an empty array.
			return new ServerV2.MgmtScanProfile() 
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
				IsReadOnly = source.IsReadOnly,
				Configs = source.Configs?.Select(x => mapper.Map<MgmtScanConfig, ServerV2.MgmtScanConfig>(x)).ToArray(),
				State = mapper.Map<MgmtChangeState, ServerV2.MgmtChangeState>(source.State),
				ExtendedConfiguration = source.ExtendedConfiguration,
				FieldAssignment = source.FieldAssignment?.Select(x => mapper.Map<MgmtScanProfileFieldAssignment, ServerV2.MgmtScanProfileFieldAssignment>(x)).ToArray(),
			};
		}
	}
}
