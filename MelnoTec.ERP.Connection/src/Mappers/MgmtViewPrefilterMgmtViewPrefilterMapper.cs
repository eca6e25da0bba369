/*
 * Builds a new MgmtViewPrefilter from an existing one. Its Configuration entries and FilterView go
 * through the mapper, and the rest is assigned directly.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Registers this class as the MgmtViewPrefilter to MgmtViewPrefilter mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtViewPrefilter), typeof(MgmtViewPrefilter))]
    internal class MgmtViewPrefilterMgmtViewPrefilterMapper : TypeMapperBase<MgmtViewPrefilter, MgmtViewPrefilter>
    {
        /// <summary>
        /// A null source returns null. FilterView is mapped as an MgmtView, and that view's mapper
        /// maps Prefilters again, so the copy descends through nested views and prefilters as deep
        /// as the source graph goes.
        /// </summary>
        protected override MgmtViewPrefilter Map(MgmtViewPrefilter source, IMapper mapper)
            => source == null
            ? null
            : new MgmtViewPrefilter
            {
                Name = source.Name,
                DisplayName = source.DisplayName,
                State = source.State,
                AvailableExpression = source.AvailableExpression,
                Configuration = source.Configuration?.Select(a => mapper.Map<MgmtViewPrefilterConfiguration, MgmtViewPrefilterConfiguration>(a)).ToArray(),
                FilterView = mapper.Map<MgmtView, MgmtView>(source.FilterView),
                TableColumnId = source.TableColumnId,
                ExtendedConfiguration = source.ExtendedConfiguration,
            };
    }
}
