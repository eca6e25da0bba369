/*
 * Converts MgmtScheduledActionExecutionStrategy values both ways between the ServerV2 enum and the
 * Connection enum of the same name, using the flags enum mapper base and passing true to its
 * constructor, so each direction has its own mapper.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    internal class ServerV2MgmtScheduledActionExecutionStrategyMapper : FlagsEnumeTypeMapperBase<ServerV2.MgmtScheduledActionExecutionStrategy, MgmtScheduledActionExecutionStrategy>
    {
        public ServerV2MgmtScheduledActionExecutionStrategyMapper() : base(true)
        {

        }
    }

    internal class MgmtScheduledActionExecutionStrategyMapper : FlagsEnumeTypeMapperBase<MgmtScheduledActionExecutionStrategy, ServerV2.MgmtScheduledActionExecutionStrategy>
    {
        public MgmtScheduledActionExecutionStrategyMapper() : base(true)
        {

        }
    }
}
