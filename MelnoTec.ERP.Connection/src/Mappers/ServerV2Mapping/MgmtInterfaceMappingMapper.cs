/*
 * Copies a local MgmtInterfaceMapping into a new ServerV2.MgmtInterfaceMapping, assigning the
 * scalar fields directly and converting each FieldMapping entry through the shared IMapper for the
 * MgmtInterfaceFieldMapping pair. A null FieldMapping stays null, and an empty one becomes an
 * empty array.
 */
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MgmtInterfaceMapping"/> => <see cref="MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceMapping"/>"
	/// </summary>
	[GeneratedMapper(typeof(MgmtInterfaceMapping), typeof(ServerV2.MgmtInterfaceMapping))]
	internal class MgmtInterfaceMappingMapper : TypeMapperBase<MgmtInterfaceMapping, ServerV2.MgmtInterfaceMapping>
	{
		protected override ServerV2.MgmtInterfaceMapping Map(MgmtInterfaceMapping source, IMapper mapper)
		{
			// A null source yields null rather than an object with default fields.
			if (source == null) 
				return null;
			return new ServerV2.MgmtInterfaceMapping() 
			{
				ApplicationId = source.ApplicationId,
				InterfaceName = source.InterfaceName,
				TableName = source.TableName,
				FieldName = source.FieldName,
				ViewGroupName = source.ViewGroupName,
				Timestamp = source.Timestamp,
				FieldMapping = source.FieldMapping?.Select(x => mapper.Map<MgmtInterfaceFieldMapping, ServerV2.MgmtInterfaceFieldMapping>(x)).ToArray(),
			};
		}
	}
}
