/*
 * Converts an import history entry between the client and server types, with one converter for
 * each direction. Both copy Timestamp, Version and ImportedBy member by member and return null for
 * a null source, so a round trip keeps those three values. The MgmtImportInformation converters
 * reach these converters through the shared mapper, once for each History element.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtImportHistoryEntry), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry))]
    internal partial class MgmtImportHistoryEntryMapper : TypeMapperBase<MgmtImportHistoryEntry, MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry>
    {
        /// <summary>
        /// This converts client to server. No member needs a nested conversion, so the mapper
        /// argument is not used.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry Map(global::MelnoTec.ERP.Connection.MgmtImportHistoryEntry source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // Null in, null out: this check stops the method from failing on source.Timestamp.
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry
            {
                Timestamp = source.Timestamp,
                Version = source.Version,
                ImportedBy = source.ImportedBy,
            };
        }
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry), typeof(MgmtImportHistoryEntry))]
    internal partial class MgmtImportHistoryEntryMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry, MgmtImportHistoryEntry>
    {
        /// <summary>
        /// This converts server to client and mirrors the converter above member for member.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtImportHistoryEntry Map(global::MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.MgmtImportHistoryEntry
            {
                Timestamp = source.Timestamp,
                Version = source.Version,
                ImportedBy = source.ImportedBy,
            };
        }
    }
}
