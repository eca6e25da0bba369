/*
 * Copies an MgmtExportInformation. The change, lock and data flags, ExportID and RootDirSuggestion
 * are assigned directly. Each History entry goes to mapper.Map as an MgmtExportHistoryEntry, and
 * that entry's own mapper then maps its Dependencies.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(MgmtExportInformation), typeof(MgmtExportInformation))]
    internal class MgmtExportInformationCloneMapper : TypeMapperBase<MgmtExportInformation, MgmtExportInformation>
    {
        protected override MgmtExportInformation Map(MgmtExportInformation source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new MgmtExportInformation();
            returnValue.HasChanged = source.HasChanged;
            returnValue.IsLocked = source.IsLocked;
            returnValue.WithData = source.WithData;
            returnValue.ExportID = source.ExportID;
            returnValue.RootDirSuggestion = source.RootDirSuggestion;
            // Select keeps History in order, and a null History stays null.
            returnValue.History = source.History?.Select(a => mapper.Map<MgmtExportHistoryEntry, MgmtExportHistoryEntry>(a)).ToArray();
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
