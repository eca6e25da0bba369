/*
 * Copies an MgmtImportHistoryEntry by assigning Timestamp, Version and ImportedBy to a new
 * instance. Nothing is passed to the mapper, and a null source maps to null.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(MgmtImportHistoryEntry), typeof(MgmtImportHistoryEntry))]
    internal class MgmtImportHistoryEntryCloneMapper : TypeMapperBase<MgmtImportHistoryEntry, MgmtImportHistoryEntry>
    {
        protected override MgmtImportHistoryEntry Map(MgmtImportHistoryEntry source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new MgmtImportHistoryEntry();
            returnValue.Timestamp = source.Timestamp;
            returnValue.Version = source.Version;
            returnValue.ImportedBy = source.ImportedBy;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
