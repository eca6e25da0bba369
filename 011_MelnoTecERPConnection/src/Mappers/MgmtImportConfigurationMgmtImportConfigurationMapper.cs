using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an import configuration. The key fields, key expressions and conflict types are
    /// copied as plain values and are not checked here.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtImportConfiguration), typeof(global::MgmtImportConfiguration))]
    internal class MgmtImportConfigurationMgmtImportConfigurationMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtImportConfiguration, global::MgmtImportConfiguration>
    {
        protected override global::MgmtImportConfiguration Map(global::MgmtImportConfiguration source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtImportConfiguration()
            {
                ImportType = source.ImportType,
                InternalName = source.InternalName,
                DisplayName = source.DisplayName,
                ImportName = source.ImportName,
                IsActiveExpression = source.IsActiveExpression,
                DisplayNameConfig = source.DisplayNameConfig,
                ImportConfigJson = source.ImportConfigJson,
                FileKeyField = source.FileKeyField,
                FileKeyExpression = source.FileKeyExpression,
                DBKeyField = source.DBKeyField,
                DBKeyExpression = source.DBKeyExpression,
                FileConflictType = source.FileConflictType,
                DBConflictType = source.DBConflictType,
                FieldConfig = source.FieldConfig?.Select(a => mapper.Map<global::FieldImportConfiguration, global::FieldImportConfiguration>(a))?.ToArray(),
                ImportFields = source.ImportFields?.Select(a => mapper.Map<global::MgmtImportField, global::MgmtImportField>(a))?.ToArray(),
                IconName = source.IconName,
                IsReadOnly = source.IsReadOnly
            };
        }
    }
}
