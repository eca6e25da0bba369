/*
 * Clones one ERPViewSummaryConfiguration. ERPViewConfigurationMapper requests this type pair for
 * each entry of its SummaryConfiguration, so summary rows in the copied configuration are new
 * objects.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region ERPViewSummaryConfiguration


    #region ERPViewSummaryConfigurationCloneMapper

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(ERPViewSummaryConfiguration), typeof(ERPViewSummaryConfiguration))]
    class ERPViewSummaryConfigurationCloneMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<ERPViewSummaryConfiguration, ERPViewSummaryConfiguration>
    {
        protected override ERPViewSummaryConfiguration Map(ERPViewSummaryConfiguration source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            // A null source gives null. A property added to the type must be added to this list to
            // appear in the copy.
            return new ERPViewSummaryConfiguration()
            {
                Type = source.Type,
                FieldName = source.FieldName,
                DisplayFormat = source.DisplayFormat,
                Column = source.Column,
            };
        }
    }
    #endregion


    #endregion //ERPViewSummaryConfiguration
}
