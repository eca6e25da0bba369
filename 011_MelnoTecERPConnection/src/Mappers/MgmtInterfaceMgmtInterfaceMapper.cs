using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an interface together with its fields, referencing column and mapping. The
    /// MappingTableId, MappingTableColumnId and MappingViewGroupId ids are copied as they are and
    /// are not checked against the mapped objects.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtInterface), typeof(global::MgmtInterface))]
    internal class MgmtInterfaceMgmtInterfaceMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtInterface, global::MgmtInterface>
    {
        protected override global::MgmtInterface Map(global::MgmtInterface source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtInterface()
            {
                ApplicationId = source.ApplicationId,
                State = source.State,
                Id = source.Id,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Type = source.Type,
                IsReadOnly = source.IsReadOnly,
                MappingTableId = source.MappingTableId,
                MappingTableColumnId = source.MappingTableColumnId,
                MappingViewGroupId = source.MappingViewGroupId,
                Mandatory = source.Mandatory,
                ExtendedConfiguration = source.ExtendedConfiguration,
                Fields = source.Fields?.Select(a => mapper.Map<global::MgmtInterfaceField, global::MgmtInterfaceField>(a))?.ToArray(),
                ReferencingColumn = mapper.Map<global::MgmtTableColumnWithTable, global::MgmtTableColumnWithTable>(source.ReferencingColumn),
                HasError = source.HasError,
                Timestamp = source.Timestamp,
                InterfaceMapping = mapper.Map<global::MgmtInterfaceMapping, global::MgmtInterfaceMapping>(source.InterfaceMapping)
            };
        }
    }
}
