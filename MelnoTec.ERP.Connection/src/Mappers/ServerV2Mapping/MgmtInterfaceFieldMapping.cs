/*
 * Converts field mappings between the local and ServerV2 shapes. The mapper without a suffix goes
 * from local to ServerV2, and the "1" mapper goes from ServerV2 to local. Each direction sets the
 * same three members and returns null for a null source.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtInterfaceFieldMapping), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping))]
    internal partial class MgmtInterfaceFieldMappingMapper : TypeMapperBase<MgmtInterfaceFieldMapping, MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping>
    {
        protected override global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping Map(global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMapping source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping
            {
                // InterfaceFieldName and Mapping are copied as they are; only Type is converted
                // through the mapper.
                InterfaceFieldName = source.InterfaceFieldName,
                Mapping = source.Mapping,
                Type = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMappingType, global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMappingType>(source.Type),
            };
        }
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping), typeof(MgmtInterfaceFieldMapping))]
    internal partial class MgmtInterfaceFieldMappingMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping, MgmtInterfaceFieldMapping>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMapping Map(global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMapping source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMapping
            {
                // This mirrors the opposite direction member for member, so a round trip changes a
                // value only through the Type conversion.
                InterfaceFieldName = source.InterfaceFieldName,
                Mapping = source.Mapping,
                Type = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMappingType, global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMappingType>(source.Type),
            };
        }
    }
}
