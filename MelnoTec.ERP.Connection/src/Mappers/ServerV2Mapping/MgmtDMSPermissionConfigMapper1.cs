/*
 * Converts a ServerV2 DMS permission configuration into the client MgmtDMSPermissionConfig. Plain
 * values are copied, and the entity type, the change state and each credential in the three
 * credential lists are handed to the injected mapper.
 */
using MelnoTec.Mapping.Abstractions;

using System.Linq;

using ServerV2 = MelnoTec.ERP.Connection.ServerV2;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Implements a automatic generated mapping between ServerV2.MgmtDMSPermissionConfig and MgmtDMSPermissionConfig.
    /// </summary>
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtDMSPermissionConfig), typeof(MgmtDMSPermissionConfig))]
    class MgmtDMSPermissionConfigMapper1 : TypeMapperBase<ServerV2.MgmtDMSPermissionConfig, MgmtDMSPermissionConfig>
    {
        protected override MgmtDMSPermissionConfig Map(ServerV2.MgmtDMSPermissionConfig source, IMapper mapper)
        {
            // A null source gives null rather than an empty configuration, so callers must check
            // the result.
            if (source is null)
            {
                return null;
            }
            
            // Allow, Deny and Inheritable stay null when the source list is null. Otherwise each
            // credential is mapped in order into a new array, so two source credentials give a
            // two-element array.
            var retVal = new MgmtDMSPermissionConfig
            {
                Id = source.Id,
                EntityType = mapper.Map<ServerV2.MgmtDMSConfigEntityType, MgmtDMSConfigEntityType>(source.EntityType),
                Entity = source.Entity,
                Allow = source.Allow?.Select(a => mapper.Map<ServerV2.DMSCredential, DMSCredential>(a)).ToArray(),
                Deny = source.Deny?.Select(a => mapper.Map<ServerV2.DMSCredential, DMSCredential>(a)).ToArray(),
                Inheritable = source.Inheritable?.Select(a => mapper.Map<ServerV2.DMSCredential, DMSCredential>(a)).ToArray(),
                ExtendedConfiguration = source.ExtendedConfiguration,
                State = mapper.Map<ServerV2.MgmtChangeState, MgmtChangeState>(source.State)
            };

            return retVal;
        }
    }
}
