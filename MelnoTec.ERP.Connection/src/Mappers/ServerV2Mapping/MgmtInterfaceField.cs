/*
 * Converts interface fields between the local shape and the ServerV2 shape. Unlike the interface
 * mappers, the mapper without a suffix goes from local to ServerV2 here, and the "1" mapper goes
 * the other way. Both directions set the same thirteen members. Type, StorageType, MappingType and
 * State are converted through the shared IMapper; the rest are copied as they are.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtInterfaceField), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField))]
    internal partial class MgmtInterfaceFieldMapper : TypeMapperBase<MgmtInterfaceField, MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField>
    {
        /// <summary>
        /// A null source returns null without calling the mapper for any of the four enum members.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField Map(global::MelnoTec.ERP.Connection.MgmtInterfaceField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField
            {
                // Mapping and ExtendedConfiguration are assigned directly, so they are not
                // converted, and only MappingType passes through the mapper.
                Id = source.Id,
                FieldName = source.FieldName,
                DisplayName = source.DisplayName,
                Description = source.Description,
                Mandatory = source.Mandatory,
                Type = mapper.Map<global::MelnoTec.ERP.Connection.ERPDataType, global::MelnoTec.ERP.Connection.ServerV2.ERPDataType>(source.Type),
                StorageType = mapper.Map<global::MelnoTec.ERP.Connection.ERPStorageType, global::MelnoTec.ERP.Connection.ServerV2.ERPStorageType>(source.StorageType),
                MappingType = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMappingType, global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMappingType>(source.MappingType),
                Mapping = source.Mapping,
                ExtendedConfiguration = source.ExtendedConfiguration,
                IsSystemField = source.IsSystemField,
                IsReadOnly = source.IsReadOnly,
                State = mapper.Map<global::MelnoTec.ERP.Connection.MgmtChangeState, global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
            };
        }
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField), typeof(MgmtInterfaceField))]
    internal partial class MgmtInterfaceFieldMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField, MgmtInterfaceField>
    {
        /// <summary>
        /// This direction sets exactly the members that the opposite mapper sets, so a round trip
        /// keeps every member unless an enum conversion changes a value.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtInterfaceField Map(global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.MgmtInterfaceField
            {
                // The initializer order differs from the opposite mapper but assigns the same
                // members.
                Id = source.Id,
                FieldName = source.FieldName,
                DisplayName = source.DisplayName,
                Description = source.Description,
                Mandatory = source.Mandatory,
                IsReadOnly = source.IsReadOnly,
                Type = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPDataType, global::MelnoTec.ERP.Connection.ERPDataType>(source.Type),
                StorageType = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPStorageType, global::MelnoTec.ERP.Connection.ERPStorageType>(source.StorageType),
                MappingType = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceFieldMappingType, global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMappingType>(source.MappingType),
                Mapping = source.Mapping,
                State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, global::MelnoTec.ERP.Connection.MgmtChangeState>(source.State),
                ExtendedConfiguration = source.ExtendedConfiguration,
                IsSystemField = source.IsSystemField,
            };
        }
    }
}
