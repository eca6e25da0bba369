/*
 * Copies a scheduled job. Its schedule is carried over by assigning Action, TimeUnit, Interval and
 * ExecutionStrategy directly and by giving ExecutionAt and ExecutionDays new arrays that hold the
 * same elements. Ids, Timestamp, State and ExtendedConfiguration are assigned directly as well.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a scheduled job, including its run state: LastExecution, ExecutedSuccessfully and
    /// LastMessage. The copy therefore reports the same last run as the source.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtScheduledAction), typeof(global::MelnoTec.ERP.Connection.MgmtScheduledAction))]
    internal class MgmtScheduledActionMgmtScheduledActionMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtScheduledAction, global::MelnoTec.ERP.Connection.MgmtScheduledAction>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtScheduledAction Map(global::MelnoTec.ERP.Connection.MgmtScheduledAction source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null job returns null before any member is read.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtScheduledAction()
            {
                // ExecutionAt and ExecutionDays stay null when the source lists are null.
                // Otherwise each becomes a new array in the same order; for example, three
                // execution times give a new three-entry array, so changing it in the copy does
                // not change the source's times.
                Id = source.Id,
                Timestamp = source.Timestamp,
                State = source.State,
                ApplicationId = source.ApplicationId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Action = source.Action,
                TimeUnit = source.TimeUnit,
                Interval = source.Interval,
                ExecutionAt = source.ExecutionAt?.ToArray(),
                ExecutionDays = source.ExecutionDays?.ToArray(),
                ExecutionStrategy = source.ExecutionStrategy,
                LastExecution = source.LastExecution,
                ExecutedSuccessfully = source.ExecutedSuccessfully,
                LastMessage = source.LastMessage,
                ExtendedConfiguration = source.ExtendedConfiguration
            };
        }
    }
}
