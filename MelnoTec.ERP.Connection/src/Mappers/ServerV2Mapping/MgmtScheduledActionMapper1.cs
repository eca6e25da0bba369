/*
 * Builds the unqualified MgmtScheduledAction from its ServerV2 counterpart. It mirrors
 * MgmtScheduledActionMapper with source and target swapped. The state, time unit and execution
 * strategy go through the caller's IMapper. The two schedule sequences are copied into new arrays,
 * and every other field is assigned unchanged.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction), typeof(MgmtScheduledAction))]
    internal class MgmtScheduledActionMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction, MgmtScheduledAction>
    {
        protected override MgmtScheduledAction Map(MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction source, IMapper mapper)
        {
            // Null in gives null out, the same as in the opposite-direction mapper.
            if (source == null)
            {
                return null;
            }

            // ToArray runs here and not later, so ExecutionAt and ExecutionDays are snapshots. If
            // items are later added to or removed from the source sequences, the target does not
            // change, and a null sequence stays null.
            var target = new MgmtScheduledAction
            {
                Id = source.Id,
                Timestamp = source.Timestamp,
                State = mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
                ApplicationId = source.ApplicationId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Action = source.Action,
                TimeUnit = mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtScheduledActionUnitType, MgmtScheduledActionUnitType>(source.TimeUnit),
                Interval = source.Interval,
                ExecutionAt = source.ExecutionAt?.ToArray<System.TimeSpan>(),
                ExecutionDays = source.ExecutionDays?.ToArray<Int32>(),
                ExecutionStrategy = mapper.Map<MelnoTec.ERP.Connection.ServerV2.MgmtScheduledActionExecutionStrategy, MgmtScheduledActionExecutionStrategy>(source.ExecutionStrategy),
                LastExecution = source.LastExecution,
                ExecutedSuccessfully = source.ExecutedSuccessfully,
                LastMessage = source.LastMessage,
                ExtendedConfiguration = source.ExtendedConfiguration,
            };

            return target;
        }
    }
}
