/*
 * Copies a local MgmtScanProfileFieldAssignment into a new
 * ServerV2.MgmtScanProfileFieldAssignment, assigning FieldName, Value and Expression directly.
 * There is no nested mapping, so the IMapper argument goes unused.
 */
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MgmtScanProfileFieldAssignment"/> => <see cref="MelnoTec.ERP.Connection.ServerV2.MgmtScanProfileFieldAssignment"/>"
	/// </summary>
	[GeneratedMapper(typeof(MgmtScanProfileFieldAssignment), typeof(ServerV2.MgmtScanProfileFieldAssignment))]
	internal class MgmtScanProfileFieldAssignmentMapper : TypeMapperBase<MgmtScanProfileFieldAssignment, ServerV2.MgmtScanProfileFieldAssignment>
	{
		protected override ServerV2.MgmtScanProfileFieldAssignment Map(MgmtScanProfileFieldAssignment source, IMapper mapper)
		{
			// A null assignment yields null rather than an object with default fields.
			if (source == null) 
				return null;
			return new ServerV2.MgmtScanProfileFieldAssignment() 
			{
				FieldName = source.FieldName,
				Value = source.Value,
				Expression = source.Expression,
			};
		}
	}
}
