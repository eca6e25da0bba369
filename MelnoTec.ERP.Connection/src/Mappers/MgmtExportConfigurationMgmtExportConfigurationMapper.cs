/*
 * Copies an export configuration. Each entry of Fields and Tables is sent through the given
 * mapper, and the names, version numbers, flags, expressions and JSON settings are assigned
 * directly. Both lists become new arrays in the source order, and a null list stays null. Because
 * export tables map their own fields, one call here can copy every field reachable through the
 * tables as well.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an export configuration together with its fields and tables. AdditioanlConfigJson
    /// keeps its spelling, because it has to match the member name on the type.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtExportConfiguration), typeof(global::MelnoTec.ERP.Connection.MgmtExportConfiguration))]
    internal class MgmtExportConfigurationMgmtExportConfigurationMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtExportConfiguration, global::MelnoTec.ERP.Connection.MgmtExportConfiguration>
    {
        /// <summary>
        /// All nested copies use the mapper argument, which is captured by both Select lambdas.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtExportConfiguration Map(global::MelnoTec.ERP.Connection.MgmtExportConfiguration source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null configuration returns null before Fields or Tables are read.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtExportConfiguration()
            {
                // Version and ConfigurationVersion are copied unchanged, so the copy reports the
                // same versions as the source. The Fields and Tables arrays are built at once by
                // ToArray; for example, a configuration with five top-level fields and two tables
                // gives arrays of five and two mapped entries.
                InternalName = source.InternalName,
                DisplayName = source.DisplayName,
                ExportTypeId = source.ExportTypeId,
                Version = source.Version,
                MultiExport = source.MultiExport,
                AdditioanlConfigJson = source.AdditioanlConfigJson,
                Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtExportField, global::MelnoTec.ERP.Connection.MgmtExportField>(a))?.ToArray(),
                RootDisplayName = source.RootDisplayName,
                HasConfig = source.HasConfig,
                IsActive = source.IsActive,
                IsActiveExpression = source.IsActiveExpression,
                IconName = source.IconName,
                IsReadOnly = source.IsReadOnly,
                Tables = source.Tables?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtExportTable, global::MelnoTec.ERP.Connection.MgmtExportTable>(a))?.ToArray(),
                ConfigurationVersion = source.ConfigurationVersion,
                PostOperation = source.PostOperation,
                DataProcessingFunction = source.DataProcessingFunction
            };
        }
    }
}
