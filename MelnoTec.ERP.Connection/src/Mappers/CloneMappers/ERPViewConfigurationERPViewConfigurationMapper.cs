/*
 * Builds a new ERPViewConfiguration with all twelve view settings of the source assigned directly,
 * and none passed to the mapper. For any reference-typed member, such as Groups or
 * FormatConditions, the assignment copies only the reference, so source and copy share it.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    internal class ERPViewConfigurationERPViewConfigurationMapper : TypeMapperBase<ERPViewConfiguration, ERPViewConfiguration>
    {
        protected override ERPViewConfiguration Map(ERPViewConfiguration source, IMapper mapper)
        {
            // A null source throws NullReferenceException at the first property read, so callers
            // must pass a non-null configuration.
            return new ERPViewConfiguration
            {
                AllowFilter = source.AllowFilter,
                AllowSearch = source.AllowSearch,
                DatabaseFilter = source.DatabaseFilter,
                ExtendedConfiguration = source.ExtendedConfiguration,
                Filter = source.Filter,
                FormatConditions = source.FormatConditions,
                GroupCount = source.GroupCount,
                Groups = source.Groups,
                ShowGroupBox = source.ShowGroupBox,
                ShowPreview = source.ShowPreview,
                ShowSummary = source.ShowSummary,
                SummaryConfiguration = source.SummaryConfiguration,
            };
        }
    }
}
