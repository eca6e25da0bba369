/*
 * Copies a DMS permission config so that the Allow, Deny and Inheritable lists of the copy can be
 * changed without touching the source, while Id, EntityType, Entity, ExtendedConfiguration and
 * State are assigned directly.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a DMS permission config. Allow, Deny and Inheritable are copied with ToArray, so
    /// their elements are not mapped.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig), typeof(global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig))]
    internal class MgmtDMSPermissionConfigMgmtDMSPermissionConfigMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig, global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig Map(global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null source returns null before any member is read, which keeps the later reads of
            // source members from throwing.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtDMSPermissionConfig()
            {
                // Each ?.ToArray turns a null list into null and otherwise builds a new array in
                // the same order; for example, an Allow of two entries gives a new two-entry array
                // whose entries are the same objects as in the source.
                Id = source.Id,
                EntityType = source.EntityType,
                Entity = source.Entity,
                Allow = source.Allow?.ToArray(),
                Deny = source.Deny?.ToArray(),
                Inheritable = source.Inheritable?.ToArray(),
                ExtendedConfiguration = source.ExtendedConfiguration,
                State = source.State
            };
        }
    }
}
