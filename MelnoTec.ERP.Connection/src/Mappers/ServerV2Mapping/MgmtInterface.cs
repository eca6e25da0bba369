/*
 * Converts interface definitions between the ServerV2 shape and the local shape in both
 * directions. Plain members are copied; enums, the nested ReferencingColumn and InterfaceMapping
 * objects, and each element of Fields are passed to the shared IMapper. A null source yields null,
 * and a null Fields array stays null. The outbound mapper ignores ReferencingColumn, so a value
 * that was mapped in is not carried back.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterface), typeof(MgmtInterface))]
    internal partial class MgmtInterfaceMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtInterface, MgmtInterface>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtInterface Map(global::MelnoTec.ERP.Connection.ServerV2.MgmtInterface source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.MgmtInterface
            {
                // Of the seventeen members set here, ReferencingColumn is the only one the reverse
                // mapper does not set.
                ApplicationId = source.ApplicationId,
                State = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, global::MelnoTec.ERP.Connection.MgmtChangeState>(source.State),
                Id = source.Id,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Type = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceType, global::MelnoTec.ERP.Connection.MgmtInterfaceType>(source.Type),
                IsReadOnly = source.IsReadOnly,
                MappingTableId = source.MappingTableId,
                MappingTableColumnId = source.MappingTableColumnId,
                MappingViewGroupId = source.MappingViewGroupId,
                Mandatory = source.Mandatory,
                ExtendedConfiguration = source.ExtendedConfiguration,
                Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField, global::MelnoTec.ERP.Connection.MgmtInterfaceField>(a)).ToArray(),
                ReferencingColumn = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtTableColumnWithTable, global::MelnoTec.ERP.Connection.MgmtTableColumnWithTable>(source.ReferencingColumn),
                HasError = source.HasError,
                Timestamp = source.Timestamp,
                InterfaceMapping = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceMapping, global::MelnoTec.ERP.Connection.MgmtInterfaceMapping>(source.InterfaceMapping),
            };
        }
    }

    [GeneratedMapper(typeof(MgmtInterface), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtInterface), IgnoredMembers = new[] { "ReferencingColumn" })]
    internal partial class MgmtInterfaceMapper1 : TypeMapperBase<MgmtInterface, MelnoTec.ERP.Connection.ServerV2.MgmtInterface>
    {
        // Timestamp and HasError are copied unchanged, so a round trip returns the server's
        // original values unless local code changed them.
        protected override global::MelnoTec.ERP.Connection.ServerV2.MgmtInterface Map(global::MelnoTec.ERP.Connection.MgmtInterface source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.MgmtInterface
            {
                // Fields keeps the source element order, and each element is converted by the
                // mapper registered for MgmtInterfaceField in this direction.
                Id = source.Id,
                ApplicationId = source.ApplicationId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Type = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceType, global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceType>(source.Type),
                MappingTableId = source.MappingTableId,
                MappingTableColumnId = source.MappingTableColumnId,
                MappingViewGroupId = source.MappingViewGroupId,
                Mandatory = source.Mandatory,
                Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceField, global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceField>(a)).ToArray(),
                State = mapper.Map<global::MelnoTec.ERP.Connection.MgmtChangeState, global::MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
                IsReadOnly = source.IsReadOnly,
                ExtendedConfiguration = source.ExtendedConfiguration,
                HasError = source.HasError,
                Timestamp = source.Timestamp,
                InterfaceMapping = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceMapping, global::MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceMapping>(source.InterfaceMapping),
            };
        }
    }
}
