/*
 * Copies an interface mapping by assigning its application id, names and timestamp, and by sending
 * each FieldMapping entry through the given mapper into a new array. The array keeps the source
 * order, and a null FieldMapping stays null.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an interface mapping. Its FieldMapping entries go through the mapper, so the copy
    /// does not share them.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtInterfaceMapping), typeof(global::MelnoTec.ERP.Connection.MgmtInterfaceMapping))]
    internal class MgmtInterfaceMappingMgmtInterfaceMappingMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtInterfaceMapping, global::MelnoTec.ERP.Connection.MgmtInterfaceMapping>
    {
        /// <summary>
        /// The mapper argument is captured by the Select lambda and used for every FieldMapping
        /// entry.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtInterfaceMapping Map(global::MelnoTec.ERP.Connection.MgmtInterfaceMapping source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null mapping returns null before FieldMapping is read.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtInterfaceMapping()
            {
                // Timestamp is copied unchanged, so the copy carries the same timestamp as the
                // source. FieldMapping is filled at once by ToArray, so the copy does not keep a
                // lazy query over the source's list.
                ApplicationId = source.ApplicationId,
                InterfaceName = source.InterfaceName,
                TableName = source.TableName,
                FieldName = source.FieldName,
                ViewGroupName = source.ViewGroupName,
                Timestamp = source.Timestamp,
                FieldMapping = source.FieldMapping?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMapping, global::MelnoTec.ERP.Connection.MgmtInterfaceFieldMapping>(a))?.ToArray()
            };
        }
    }
}
