using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an export configuration together with its fields and tables. AdditioanlConfigJson
    /// keeps its spelling, because it has to match the member name on the type.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtExportConfiguration), typeof(global::MgmtExportConfiguration))]
    internal class MgmtExportConfigurationMgmtExportConfigurationMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtExportConfiguration, global::MgmtExportConfiguration>
    {
        protected override global::MgmtExportConfiguration Map(global::MgmtExportConfiguration source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtExportConfiguration()
            {
                InternalName = source.InternalName,
                DisplayName = source.DisplayName,
                ExportTypeId = source.ExportTypeId,
                Version = source.Version,
                MultiExport = source.MultiExport,
                AdditioanlConfigJson = source.AdditioanlConfigJson,
                Fields = source.Fields?.Select(a => mapper.Map<global::MgmtExportField, global::MgmtExportField>(a))?.ToArray(),
                RootDisplayName = source.RootDisplayName,
                HasConfig = source.HasConfig,
                IsActive = source.IsActive,
                IsActiveExpression = source.IsActiveExpression,
                IconName = source.IconName,
                IsReadOnly = source.IsReadOnly,
                Tables = source.Tables?.Select(a => mapper.Map<global::MgmtExportTable, global::MgmtExportTable>(a))?.ToArray(),
                ConfigurationVersion = source.ConfigurationVersion,
                PostOperation = source.PostOperation,
                DataProcessingFunction = source.DataProcessingFunction
            };
        }
    }
}
