using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtImportHistoryEntry), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry))]
    internal partial class MgmtImportHistoryEntryMapper : TypeMapperBase<MgmtImportHistoryEntry, MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry>
    {
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry), typeof(MgmtImportHistoryEntry))]
    internal partial class MgmtImportHistoryEntryMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry, MgmtImportHistoryEntry>
    {
    }
}
