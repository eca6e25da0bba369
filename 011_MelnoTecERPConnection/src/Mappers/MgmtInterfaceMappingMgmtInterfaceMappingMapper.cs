using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an interface mapping. Its FieldMapping entries go through the mapper, so the copy
    /// does not share them.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtInterfaceMapping), typeof(global::MgmtInterfaceMapping))]
    internal class MgmtInterfaceMappingMgmtInterfaceMappingMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtInterfaceMapping, global::MgmtInterfaceMapping>
    {
        protected override global::MgmtInterfaceMapping Map(global::MgmtInterfaceMapping source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtInterfaceMapping()
            {
                ApplicationId = source.ApplicationId,
                InterfaceName = source.InterfaceName,
                TableName = source.TableName,
                FieldName = source.FieldName,
                ViewGroupName = source.ViewGroupName,
                Timestamp = source.Timestamp,
                FieldMapping = source.FieldMapping?.Select(a => mapper.Map<global::MgmtInterfaceFieldMapping, global::MgmtInterfaceFieldMapping>(a))?.ToArray()
            };
        }
    }
}
