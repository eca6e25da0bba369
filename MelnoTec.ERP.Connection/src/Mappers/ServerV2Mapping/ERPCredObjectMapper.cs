/*
 * Maps ERPCredObject in both directions between the Connection type and the ServerV2 type. Both
 * mappers return null for a null source, copy Id, Name, Description, Login and the two source name
 * members unchanged, and convert Type by calling IMapper for the matching CredObjectType pair. The
 * rule mappers in ERPCredRuleMapper call these mappers for their Object member.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(ERPCredObject), typeof(ServerV2.ERPCredObject))]
    internal class ERPCredObjectMapper : TypeMapperBase<ERPCredObject, ServerV2.ERPCredObject>
    {
        /// <summary>
        /// Connection to ServerV2 direction. Type is the only member that is not a direct copy; it
        /// needs a CredObjectType to ServerV2.CredObjectType mapping reachable through the given
        /// mapper.
        /// </summary>
        protected override ServerV2.ERPCredObject Map(ERPCredObject source, IMapper mapper)
        {
            if (source is null) return null;
            return new ServerV2.ERPCredObject()
            {
                Id                = source.Id,
                Type              = mapper.Map<CredObjectType, ServerV2.CredObjectType>(source.Type),
                Name              = source.Name,
                Description       = source.Description,
                Login             = source.Login,
                SourceName        = source.SourceName,
                SourceDisplayName = source.SourceDisplayName,
            };
        }
    }

    [GeneratedMapper(typeof(ServerV2.ERPCredObject), typeof(ERPCredObject))]
    internal class ERPCredObjectMapper1 : TypeMapperBase<ServerV2.ERPCredObject, ERPCredObject>
    {
        /// <summary>
        /// ServerV2 to Connection direction; it copies the same seven members as the mapper above,
        /// so any new member has to be added to both.
        /// </summary>
        protected override ERPCredObject Map(ServerV2.ERPCredObject source, IMapper mapper)
        {
            if (source is null) return null;
            return new ERPCredObject()
            {
                Id                = source.Id,
                Type              = mapper.Map<ServerV2.CredObjectType, CredObjectType>(source.Type),
                Name              = source.Name,
                Description       = source.Description,
                Login             = source.Login,
                SourceName        = source.SourceName,
                SourceDisplayName = source.SourceDisplayName,
            };
        }
    }
}
