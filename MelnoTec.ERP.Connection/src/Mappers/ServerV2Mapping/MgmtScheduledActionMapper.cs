/*
 * Builds a new ServerV2 MgmtScheduledAction from the unqualified MgmtScheduledAction.
 * MgmtScheduledActionMapper1 does the opposite direction with the same fields. Plain values are
 * copied as they are. The state, time unit and execution strategy are passed to the IMapper
 * supplied by the caller. The two schedule collections are copied into new arrays.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtScheduledAction), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction))]
    internal class MgmtScheduledActionMapper : TypeMapperBase<MgmtScheduledAction, MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction>
    {
        protected override MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction Map(MgmtScheduledAction source, IMapper mapper)
        {
            // A null source gives a null result, not an empty target, so callers that map optional
            // actions must expect null back.
            if (source == null)
            {
                return null;
            }

            // The ?. operator keeps a null ExecutionAt or ExecutionDays as null. A non-null one is
            // copied into a fresh array: three execution days become a new three-element int array
            // that no longer shares storage with the source.
            var target = new MelnoTec.ERP.Connection.ServerV2.MgmtScheduledAction
            {
                Id = source.Id,
                Timestamp = source.Timestamp,
                State = mapper.Map<MgmtChangeState,MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
                ApplicationId = source.ApplicationId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Action = source.Action,
                TimeUnit = mapper.Map<MgmtScheduledActionUnitType, MelnoTec.ERP.Connection.ServerV2.MgmtScheduledActionUnitType>(source.TimeUnit),
                Interval = source.Interval,
                ExecutionAt = source.ExecutionAt?.ToArray<System.TimeSpan>(),
                ExecutionDays = source.ExecutionDays?.ToArray<Int32>(),
                ExecutionStrategy = mapper.Map<MgmtScheduledActionExecutionStrategy, MelnoTec.ERP.Connection.ServerV2.MgmtScheduledActionExecutionStrategy>(source.ExecutionStrategy),
                LastExecution = source.LastExecution,
                ExecutedSuccessfully = source.ExecutedSuccessfully,
                LastMessage = source.LastMessage,
                ExtendedConfiguration = source.ExtendedConfiguration,
            };

            return target;
        }
    }
}
