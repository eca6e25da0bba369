/*
 * Maps export information between the client model and ServerV2 in both directions. Flags, export
 * ID and the root directory suggestion are copied directly. The history list is converted entry by
 * entry through the injected mapper, and each entry carries its own dependency list.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

using ServerV2 = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Converts server data structures to client data structures for mgmt export configuration
    /// </summary>
    [GeneratedMapper(typeof(MgmtExportInformation), typeof(ServerV2.MgmtExportInformation), IgnoredMembers = new[] { nameof(MgmtExportInformation.KeepPermission) })]
    class MgmtExportInformationMapper : TypeMapperBase<MgmtExportInformation, ServerV2.MgmtExportInformation>
    {
        // KeepPermission is listed as ignored for the client-to-server direction and is not
        // copied, so this mapper does not pass it to the ServerV2 object.
        protected override ServerV2.MgmtExportInformation Map(MgmtExportInformation source, IMapper mapper)
        {
            if (source is null)
                return null;
            // History stays null when the source has none; otherwise it becomes a new array with
            // one mapped entry per source entry.
            return new ServerV2.MgmtExportInformation
            {
                ExportID = source.ExportID,
                HasChanged = source.HasChanged,
                IsLocked = source.IsLocked,
                WithData = source.WithData,
                History = source.History?.Select(a => mapper.Map<MgmtExportHistoryEntry, ServerV2.MgmtExportHistoryEntry>(a)).ToArray(),
                RootDirSuggestion = source.RootDirSuggestion
            };
        }
    }

    /// <summary>
    /// Maps Server V2 configuration information to client export information
    /// </summary>
    [GeneratedMapper(typeof(ERP.Connection.ServerV2.MgmtExportInformation), typeof(MgmtExportInformation))]
    class MgmtExportInformationMapper1 : TypeMapperBase<ERP.Connection.ServerV2.MgmtExportInformation, MgmtExportInformation>
    {
        /// <summary>
        /// Server-to-client direction; this method does not set KeepPermission on the returned
        /// client object.
        /// </summary>
        protected override MgmtExportInformation Map(ERP.Connection.ServerV2.MgmtExportInformation source, IMapper mapper)
        {
            if (source is null)
                return null;
            return new MgmtExportInformation
            {
                HasChanged = source.HasChanged,
                IsLocked = source.IsLocked,
                WithData = source.WithData,
                ExportID = source.ExportID,
                History = source.History?.Select(a => mapper.Map<ERP.Connection.ServerV2.MgmtExportHistoryEntry, MgmtExportHistoryEntry>(a)).ToArray(),
                RootDirSuggestion= source.RootDirSuggestion
            };
        }
    }


}
