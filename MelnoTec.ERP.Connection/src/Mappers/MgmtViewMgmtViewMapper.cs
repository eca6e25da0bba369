/*
 * Builds a new MgmtView from an existing one. Besides direct property copies, it hands Group and
 * ViewConfig to their type mappers and rebuilds Columns, Actions and Prefilters element by
 * element. Copying a view therefore reaches the group, column, action and prefilter mappers, and
 * through prefilters it can reach further views.
 */
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Registers this class as the MgmtView to MgmtView mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtView), typeof(MgmtView))]
    internal class MgmtViewMgmtViewMapper : TypeMapperBase<MgmtView, MgmtView>
    {
        /// <summary>
        /// A null source returns null. Group and ViewConfig are passed to the mapper even when
        /// null, while the three collections use the null-conditional operator and keep null as
        /// null. DashboardConfig and UserConfiguration are assigned directly.
        /// </summary>
        protected override MgmtView Map(MgmtView source, IMapper mapper)
            => source == null
            ? null
            : new MgmtView
            {
                Id = source.Id,
                Name = source.Name,
                ApplicationId = source.ApplicationId,
                TableId = source.TableId,
                InterfaceId = source.InterfaceId,
                Group = mapper.Map<MgmtViewGroup, MgmtViewGroup>(source.Group),
                Columns = source.Columns?.Select(a => mapper.Map<MgmtViewColumn, MgmtViewColumn>(a)).ToArray(),
                ViewConfig = mapper.Map<ERPViewConfiguration, ERPViewConfiguration>(source.ViewConfig),
                DashboardConfig = source.DashboardConfig,
                IsReadOnly = source.IsReadOnly,
                State = source.State,
                Actions = source.Actions?.Select(a => mapper.Map<MgmtViewAction, MgmtViewAction>(a)).ToArray(),
                Prefilters = source.Prefilters?.Select(a => mapper.Map<MgmtViewPrefilter, MgmtViewPrefilter>(a)).ToArray(),
                Timestamp = source.Timestamp,
                UserConfiguration = source.UserConfiguration,
            };
    }
}
