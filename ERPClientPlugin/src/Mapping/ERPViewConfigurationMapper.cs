/*
 * Clones an ERPViewConfiguration. The flags and GroupCount are copied, and SummaryConfiguration is
 * rebuilt entry by entry through the mapper. Groups is copied into a new array, while Filter,
 * DatabaseFilter, FormatConditions and ExtendedConfiguration are assigned as they are.
 */
using MelnoTec.ERP.Connection;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region ERPViewConfiguration


    #region ERPViewConfigurationCloneMapper

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(ERPViewConfiguration), typeof(ERPViewConfiguration))]
    class ERPViewConfigurationMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<ERPViewConfiguration, ERPViewConfiguration>
    {
        protected override ERPViewConfiguration Map(ERPViewConfiguration source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            // The ?. operators keep a null SummaryConfiguration or Groups null in the copy instead
            // of throwing. A Groups array of two entries becomes a new two-entry array holding the
            // same entries.
            return new ERPViewConfiguration()
            {
                ShowSummary = source.ShowSummary,
                ShowGroupBox = source.ShowGroupBox,
                AllowSearch = source.AllowSearch,
                AllowFilter = source.AllowFilter,
                ShowPreview = source.ShowPreview,
                SummaryConfiguration = source.SummaryConfiguration?.Select(a => mapper.Map<ERPViewSummaryConfiguration, ERPViewSummaryConfiguration>(a)).ToArray(),
                Groups = source.Groups?.ToArray(),
                GroupCount = source.GroupCount,
                Filter = source.Filter,

                DatabaseFilter = source.DatabaseFilter,
                FormatConditions = source.FormatConditions,

                ExtendedConfiguration = source.ExtendedConfiguration
            };
        }
    }
    #endregion

    #endregion //ERPViewConfiguration
}
