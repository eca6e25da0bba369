/*
 * Converts view flags both ways between ServerV2.ViewFlags and the differently named ERPViewFlags,
 * through flags enum mapper bases whose constructors both pass true.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    internal class ServerV2ERPViewFlagsMapper : FlagsEnumeTypeMapperBase<ServerV2.ViewFlags, ERPViewFlags>
    {
        public ServerV2ERPViewFlagsMapper() : base(true)
        {

        }
    }

    internal class ERPViewFlagsMapper : FlagsEnumeTypeMapperBase<ERPViewFlags, ServerV2.ViewFlags>
    {
        public ERPViewFlagsMapper() : base(true)
        {

        }
    }
}
