/*
 * Copies an interface. Each entry of Fields is sent through the given mapper, and so are the
 * single ReferencingColumn and InterfaceMapping objects. Ids, names, type, flags, Timestamp and
 * ExtendedConfiguration are assigned directly. Fields becomes a new array in the source order, and
 * a null list stays null.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an interface together with its fields, referencing column and mapping. The
    /// MappingTableId, MappingTableColumnId and MappingViewGroupId ids are copied as they are and
    /// are not checked against the mapped objects.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtInterface), typeof(global::MelnoTec.ERP.Connection.MgmtInterface))]
    internal class MgmtInterfaceMgmtInterfaceMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtInterface, global::MelnoTec.ERP.Connection.MgmtInterface>
    {
        /// <summary>
        /// All nested copies use the mapper argument, so this method only chooses which members are
        /// mapped and which are assigned.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtInterface Map(global::MelnoTec.ERP.Connection.MgmtInterface source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null interface returns null, so none of the three nested mappings run.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtInterface()
            {
                // HasError, Timestamp and State are copied unchanged, so the copy reports the same
                // state as the source. For example, an interface with three fields, a referencing
                // column and a mapping gives a new array of three mapped fields and one mapped
                // copy each of the column and the mapping.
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
                Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceField, global::MelnoTec.ERP.Connection.MgmtInterfaceField>(a))?.ToArray(),
                ReferencingColumn = mapper.Map<global::MelnoTec.ERP.Connection.MgmtTableColumnWithTable, global::MelnoTec.ERP.Connection.MgmtTableColumnWithTable>(source.ReferencingColumn),
                HasError = source.HasError,
                Timestamp = source.Timestamp,
                InterfaceMapping = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceMapping, global::MelnoTec.ERP.Connection.MgmtInterfaceMapping>(source.InterfaceMapping)
            };
        }
    }
}
