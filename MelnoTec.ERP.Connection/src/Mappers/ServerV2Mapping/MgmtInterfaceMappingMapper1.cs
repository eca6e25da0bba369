/*
 * Builds a local MgmtInterfaceMapping from a ServerV2.MgmtInterfaceMapping, the reverse of
 * MgmtInterfaceMappingMapper, with FieldMapping entries converted one by one through the shared
 * IMapper. Map fills the whole object first and then calls AfterMapping, which receives the
 * finished destination.
 */
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceMapping"/> => <see cref="MgmtInterfaceMapping"/>"
	/// </summary>
	[GeneratedMapper(typeof(ServerV2.MgmtInterfaceMapping), typeof(MgmtInterfaceMapping))]
	internal class MgmtInterfaceMappingMapper1 : TypeMapperBase<ServerV2.MgmtInterfaceMapping, MgmtInterfaceMapping>
	{
		/// <summary>
		/// Runs after the initializer, so any value written here replaces the one set in Map.
		/// </summary>
		private void AfterMapping(ServerV2.MgmtInterfaceMapping source, MgmtInterfaceMapping destination, IMapper mapper)
		{
			// The server Timestamp is nullable; a null becomes DateTime.MinValue. A round trip of
			// a null therefore returns DateTime.MinValue to the server, not null.
			destination.Timestamp = source.Timestamp ?? DateTime.MinValue;
		}

		protected override MgmtInterfaceMapping Map(ServerV2.MgmtInterfaceMapping source, IMapper mapper)
		{
			// A null source returns before AfterMapping, so the hook never sees a null
			// destination.
			if (source == null) 
				return null;
			MgmtInterfaceMapping destination = new MgmtInterfaceMapping() 
			{
				ApplicationId = source.ApplicationId,
				InterfaceName = source.InterfaceName,
				TableName = source.TableName,
				FieldName = source.FieldName,
				ViewGroupName = source.ViewGroupName,
				Timestamp = source.Timestamp ?? DateTime.MinValue,
				FieldMapping = source.FieldMapping?.Select(x => mapper.Map<ServerV2.MgmtInterfaceFieldMapping, MgmtInterfaceFieldMapping>(x)).ToArray(),
			};
			AfterMapping(source, destination, mapper);
			return destination;
		}
	}
}
