/*
 * Builds a new MgmtVirtualGroup from an existing one by assigning each property directly. Nothing
 * is passed to the mapper.
 */
using MelnoTec.Mapping.Abstractions;
using System;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Registers this class as the MgmtVirtualGroup to MgmtVirtualGroup mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtVirtualGroup), typeof(MgmtVirtualGroup))]
    internal class MgmtVirtualGroupMgmtVirtualGroupMapper : TypeMapperBase<MgmtVirtualGroup, MgmtVirtualGroup>
    {
        /// <summary>
        /// A null source gives null. Otherwise Id, Timestamp, State and the other listed values are
        /// assigned one by one, with ExtendedConfiguration taken as it stands.
        /// </summary>
        protected override MgmtVirtualGroup Map(MgmtVirtualGroup source, IMapper mapper)
            => source == null
            ? null
            : new MgmtVirtualGroup
            {
                Id = source.Id,
                Timestamp = source.Timestamp,
                State = source.State,
                ApplicationId = source.ApplicationId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Description = source.Description,
                EntityId = source.EntityId,
                SetOnImport = source.SetOnImport,
                ExtendedConfiguration = source.ExtendedConfiguration,
            };
    }
}
