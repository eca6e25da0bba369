/*
 * Converts ServerV2 data cache metadata to the Connection type: the reference id, last change
 * stamp and view filter are copied directly, while the columns and the view mapping go through
 * IMapper.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(ServerV2.ERPDataCacheInfo), typeof(ERPDataCacheInfo))]
    internal class ERPDataCacheInfoMapper : TypeMapperBase<ServerV2.ERPDataCacheInfo, ERPDataCacheInfo>
    {
        protected override ERPDataCacheInfo Map(ServerV2.ERPDataCacheInfo source, IMapper mapper)
        {
            if (source is null) return null;
            // Columns stays null for a null source list; otherwise each column is mapped by
            // ERPDataCacheColumnMapper through IMapper. ViewMapping goes through IMapper with the
            // same dictionary type on both sides.
            return new ERPDataCacheInfo()
            {
                CacheRefId     = source.CacheRefId,
                LastDataChange = source.LastDataChange,
                Columns        = source.Columns?.Select(a=>mapper.Map<ServerV2.ERPDataCacheColumn, ERPDataCacheColumn>(a)).ToArray(),
                ViewMapping    = mapper.Map<Dictionary<string,string>, Dictionary<string,string>>(source.ViewMapping),
                ViewFilter     = source.ViewFilter,
            };
        }
    }
}
