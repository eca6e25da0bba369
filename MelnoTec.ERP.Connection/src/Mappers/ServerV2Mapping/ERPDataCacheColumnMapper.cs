/*
 * Turns one ServerV2 data cache column into the Connection type, copying FieldName directly and
 * converting StorageType through IMapper for the ERPStorageType pair; a null source yields null.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(ServerV2.ERPDataCacheColumn), typeof(ERPDataCacheColumn))]
    internal class ERPDataCacheColumnMapper : TypeMapperBase<ServerV2.ERPDataCacheColumn, ERPDataCacheColumn>
    {
        protected override ERPDataCacheColumn Map(ServerV2.ERPDataCacheColumn source, IMapper mapper)
        {
            if (source is null) return null;
            // ERPDataCacheInfoMapper calls this mapper once for each column.
            return new ERPDataCacheColumn()
            {
                FieldName   = source.FieldName,
                StorageType = mapper.Map<ServerV2.ERPStorageType, ERPStorageType>(source.StorageType),
            };
        }
    }
}
