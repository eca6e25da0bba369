/*
 * Maps a client view configuration to its server form. Display switches and the group count are
 * copied directly. SummaryConfiguration is rebuilt item by item through the shared mapper for the
 * client-to-server summary pair.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(Connection.ERPViewConfiguration), typeof(MelnoTec.ERP.Connection.ServerV2.ERPViewConfiguration))]
internal partial class ERPViewConfigurationMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ERPViewConfiguration, global::MelnoTec.ERP.Connection.ServerV2.ERPViewConfiguration>
{
    protected override global::MelnoTec.ERP.Connection.ServerV2.ERPViewConfiguration Map(global::MelnoTec.ERP.Connection.ERPViewConfiguration source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ServerV2.ERPViewConfiguration
        {
            // Groups, Filter, DatabaseFilter and FormatConditions are assigned without the mapper,
            // so the server object holds the client's values as they are. Only
            // SummaryConfiguration gets a new array, and it stays null when the client has none.
            ShowSummary = source.ShowSummary,
            ShowGroupBox = source.ShowGroupBox,
            AllowSearch = source.AllowSearch,
            AllowFilter = source.AllowFilter,
            ShowPreview = source.ShowPreview,
            GroupCount = source.GroupCount,
            SummaryConfiguration = source.SummaryConfiguration?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ERPViewSummaryConfiguration, global::MelnoTec.ERP.Connection.ServerV2.ERPViewSummaryConfiguration>(a)).ToArray(),
            Groups = source.Groups,
            Filter = source.Filter,
            DatabaseFilter = source.DatabaseFilter,
            FormatConditions = source.FormatConditions,
            ExtendedConfiguration = source.ExtendedConfiguration,
        };
    }
}
