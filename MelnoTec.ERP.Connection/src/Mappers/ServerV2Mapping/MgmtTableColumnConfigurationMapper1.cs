/*
 * Converts a ServerV2 column configuration entry back into the unqualified type.
 * MgmtTableColumnMapper1 relies on this for each Configuration element.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration), typeof(MgmtTableColumnConfiguration))]
    internal class MgmtTableColumnConfigurationMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration, MgmtTableColumnConfiguration>
    {
        protected override MgmtTableColumnConfiguration Map(MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnConfiguration source, IMapper mapper)
        {
            if (source == null)
            {
                return null;
            }

            // Only ConfigType is converted through the IMapper. Key, Value and IsReadOnly are
            // copied as they are.
            return new MgmtTableColumnConfiguration { Key = source.Key, Value = source.Value, ConfigType = mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPConfigType, ERPConfigType>(source.ConfigType), IsReadOnly = source.IsReadOnly };
        }
    }
}
