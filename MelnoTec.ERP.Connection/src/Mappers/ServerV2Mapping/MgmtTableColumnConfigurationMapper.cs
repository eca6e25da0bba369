/*
 * Converts one unqualified column configuration entry, a key and value with a config type and a
 * read-only flag, into the ServerV2 type. MgmtTableColumnMapper calls this through the IMapper for
 * each entry of a column's Configuration.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtTableColumnConfiguration), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration))]
    internal class MgmtTableColumnConfigurationMapper : TypeMapperBase<MgmtTableColumnConfiguration, MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration>
    {
        protected override MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration Map(MgmtTableColumnConfiguration source, IMapper mapper)
        {
            // A null entry maps to null rather than to an empty configuration.
            if (source == null)
            {
                return null;
            }

            // ConfigType goes through the IMapper. Key, Value and IsReadOnly are assigned
            // directly.
            var target = new MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration
            {
                Key = source.Key,
                Value = source.Value,
                ConfigType = mapper.Map<ERPConfigType, MelnoTec.ERP.Connection.ServerV2.ERPConfigType>(source.ConfigType),
                IsReadOnly = source.IsReadOnly,
            };

            return target;
        }
    }
}
