/*
 * Copies an MgmtExportHistoryEntry. Timestamp, Version, CreatedBy, Changelog and Description are
 * assigned directly. Each dependency goes to mapper.Map as an MgmtExportDependency, the pairing
 * MgmtExportDependencyCloneMapper is declared for.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(MgmtExportHistoryEntry), typeof(MgmtExportHistoryEntry))]
    internal class MgmtExportHistoryEntryCloneMapper : TypeMapperBase<MgmtExportHistoryEntry, MgmtExportHistoryEntry>
    {
        protected override MgmtExportHistoryEntry Map(MgmtExportHistoryEntry source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new MgmtExportHistoryEntry();
            returnValue.Timestamp = source.Timestamp;
            returnValue.Version = source.Version;
            returnValue.CreatedBy = source.CreatedBy;
            returnValue.Changelog = source.Changelog;
            returnValue.Description = source.Description;
            // A null Dependencies stays null, and an entry with two dependencies gets a new
            // two-element array.
            returnValue.Dependencies = source.Dependencies?.Select(a => mapper.Map<MgmtExportDependency, MgmtExportDependency>(a)).ToArray();
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
