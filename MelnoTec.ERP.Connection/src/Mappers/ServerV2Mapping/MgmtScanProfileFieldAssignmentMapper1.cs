/*
 * Copies a ServerV2.MgmtScanProfileFieldAssignment into a new local
 * MgmtScanProfileFieldAssignment, assigning FieldName, Value and Expression directly. There is no
 * nested mapping, so the IMapper argument goes unused.
 */
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MelnoTec.ERP.Connection.ServerV2.MgmtScanProfileFieldAssignment"/> => <see cref="MgmtScanProfileFieldAssignment"/>"
	/// </summary>
	[GeneratedMapper(typeof(ServerV2.MgmtScanProfileFieldAssignment), typeof(MgmtScanProfileFieldAssignment))]
	internal class MgmtScanProfileFieldAssignmentMapper1 : TypeMapperBase<ServerV2.MgmtScanProfileFieldAssignment, MgmtScanProfileFieldAssignment>
	{
		protected override MgmtScanProfileFieldAssignment Map(ServerV2.MgmtScanProfileFieldAssignment source, IMapper mapper)
		{
			// A null assignment yields null rather than an object with default fields.
			if (source == null) 
				return null;
			return new MgmtScanProfileFieldAssignment() 
			{
				FieldName = source.FieldName,
				Value = source.Value,
				Expression = source.Expression,
			};
		}
	}
}
