/*
 * Maps export history entries between the client model and ServerV2 in both directions. Timestamp,
 * version, author, changelog and description are copied directly. Each entry's dependency list is
 * converted item by item through the injected mapper into the dependency type of the other side.
 */
using System.Linq;

using MelnoTec.Mapping.Abstractions;
using ServerV2 = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Converts server data structures to client data structures for mgmt export configuration
    /// </summary>
    [GeneratedMapper(typeof(MgmtExportHistoryEntry), typeof(ServerV2.MgmtExportHistoryEntry))]
    class MgmtExportHistoryEntryMapper : TypeMapperBase<MgmtExportHistoryEntry, ServerV2.MgmtExportHistoryEntry>
    {
        protected override ServerV2.MgmtExportHistoryEntry Map(MgmtExportHistoryEntry source, IMapper mapper)
        {
            if (source is null)
                return null;
            // Dependencies stays null for a null source list; otherwise each dependency is mapped
            // in order into a new array of the same length.
            return new ServerV2.MgmtExportHistoryEntry
            {
                Timestamp = source.Timestamp,
                Version = source.Version,
                CreatedBy = source.CreatedBy,
                Changelog = source.Changelog,
                Dependencies = source.Dependencies?.Select(a => mapper.Map<MgmtExportDependency, ServerV2.MgmtExportDependency>(a)).ToArray(),
                Description = source.Description
            };
        }
    }

    /// <summary>
    /// Maps V2 Server History entry to client export history entry
    /// </summary>
    [GeneratedMapper(typeof(ERP.Connection.ServerV2.MgmtExportHistoryEntry), typeof(MgmtExportHistoryEntry))]
    class MgmtExportHistoryEntryMapper1 : TypeMapperBase<ERP.Connection.ServerV2.MgmtExportHistoryEntry, MgmtExportHistoryEntry>
    {
        /// <summary>
        /// Reverse direction of the mapper above: a null server entry returns null, and its
        /// dependencies are mapped back to the client dependency type.
        /// </summary>
        protected override MgmtExportHistoryEntry Map(ERP.Connection.ServerV2.MgmtExportHistoryEntry source, IMapper mapper)
        {
            if (source is null)
                return null;
            return new MgmtExportHistoryEntry
            {
                Timestamp = source.Timestamp,
                Version = source.Version,
                CreatedBy = source.CreatedBy,
                Changelog= source.Changelog,
                Dependencies = source.Dependencies?.Select(a => mapper.Map<ERP.Connection.ServerV2.MgmtExportDependency, MgmtExportDependency>(a)).ToArray(),
                Description = source.Description
            };
        }
    }
}
