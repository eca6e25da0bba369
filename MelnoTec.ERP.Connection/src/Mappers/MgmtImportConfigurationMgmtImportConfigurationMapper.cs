/*
 * Copies an import configuration. Each entry of FieldConfig and ImportFields is sent through the
 * given mapper, and all other members, including the key fields, key expressions, conflict types
 * and JSON settings, are assigned directly. Both lists become new arrays in the source order, and
 * a null list stays null.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an import configuration. The key fields, key expressions and conflict types are
    /// copied as plain values and are not checked here.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtImportConfiguration), typeof(global::MelnoTec.ERP.Connection.MgmtImportConfiguration))]
    internal class MgmtImportConfigurationMgmtImportConfigurationMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtImportConfiguration, global::MelnoTec.ERP.Connection.MgmtImportConfiguration>
    {
        /// <summary>
        /// Both Select lambdas capture the mapper argument, so every field entry is copied through
        /// the same mapper.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtImportConfiguration Map(global::MelnoTec.ERP.Connection.MgmtImportConfiguration source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null configuration returns null before any list is read.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtImportConfiguration()
            {
                // FieldConfig and ImportFields are copied as two separate arrays, and nothing here
                // matches their entries against each other or against the key fields. For example,
                // two FieldConfig entries and four ImportFields give new arrays of two and four
                // mapped entries, each built at once by ToArray.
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
                FieldConfig = source.FieldConfig?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.FieldImportConfiguration, global::MelnoTec.ERP.Connection.FieldImportConfiguration>(a))?.ToArray(),
                ImportFields = source.ImportFields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtImportField, global::MelnoTec.ERP.Connection.MgmtImportField>(a))?.ToArray(),
                IconName = source.IconName,
                IsReadOnly = source.IsReadOnly
            };
        }
    }
}
