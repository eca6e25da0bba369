/*
 * Converts ServerV2 view actions into the connection-side type. ViewRef, SourceId and SourceName
 * are copied directly, and the nested arrays and cache info are converted through the shared
 * mapper. ViewActions and PrefilterActions become empty arrays when the source lacks them, so
 * these two are never null in the result.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

internal class ERPViewActionsMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ERPViewActions, Connection.ERPViewActions>
{
    protected override Connection.ERPViewActions Map(MelnoTec.ERP.Connection.ServerV2.ERPViewActions source, IMapper mapper)
    {
        var destination = new Connection.ERPViewActions
        {
            ViewRef = source.ViewRef,
            SourceId = source.SourceId,
            SourceName = source.SourceName,
        };

        if (source.ViewActions != null)
        {
            destination.ViewActions = mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPViewAction[], Connection.ERPViewAction[]>(source.ViewActions);
        }

        else destination.ViewActions = [];

        destination.PrefilterActions = source.PrefilterActions != null
                                       ? mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPViewPrefilterAction[], Connection.ERPViewPrefilterAction[]>(source.PrefilterActions)
                                       : [];
        // Unlike the two arrays above, ScanProfiles has no null guard, so a null value is handed
        // to the mapper as it is.
        destination.ScanProfiles = mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPScanProfile[], Connection.ERPScanProfile[]>(source.ScanProfiles);

        // When the source has no cache info, CacheInfo keeps its default value.
        if (source.CacheInfo != null)
        {
            destination.CacheInfo = mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPDataCacheInfo, Connection.ERPDataCacheInfo>(source.CacheInfo);
        }

        return destination;
    }
}
