/*
 * Converts import configurations between the ServerV2 shape and the local connection shape, one
 * mapper per direction. The inbound mapper copies plain members, hands enums and each array
 * element to the shared IMapper, and then calls AfterMapping to give ".csv" and ".vcf" imports a
 * default display name, config name, internal name and icon. The outbound mapper copies straight
 * back and adds no defaults. A null source yields null, and a null array stays null instead of
 * becoming empty.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration), typeof(MgmtImportConfiguration), IgnoredMembers = new[] { "ImportName", "IsReadOnly" })]
    internal partial class MgmtImportConfigurationMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration, MgmtImportConfiguration>
    {
        // Runs after the generated member copy, so it only fills gaps the server left empty and
        // never overwrites a value it sent. ImportName and IsReadOnly are excluded from that copy.
        private void AfterMapping(ServerV2.MgmtImportConfiguration source, MgmtImportConfiguration destination, IMapper mapper)
        {
            // Exact, case-sensitive match: ".CSV" or "csv" gets no defaults.
            if ((destination.ImportType == ".csv") || (destination.ImportType == ".vcf"))
            {
                // Null and "" both count as missing, so an empty string from the server is
                // replaced just like an absent value.
                if (string.IsNullOrEmpty(destination.DisplayName))
                {
                    // The leading dot is kept here, so ".csv" gives "Datenimport (.csv)", unlike
                    // the two names below, which strip it.
                    destination.DisplayName = $"Datenimport ({destination.ImportType})";
                }

                // ToUpper follows the current culture; for the two letter sequences that reach
                // this line the result is "CSV" or "VCF".
                if (string.IsNullOrEmpty(destination.DisplayNameConfig))
                {
                    // ".vcf" becomes "VCF-Import".
                    destination.DisplayNameConfig = $"{destination.ImportType.ToUpper().Replace(".", "")}-Import";
                }

                // Replace drops every dot, but only one leading dot can be present, because
                // ImportType is exactly ".csv" or ".vcf" here.
                if (string.IsNullOrEmpty(destination.InternalName))
                {
                    // ".csv" becomes "__csv_import".
                    destination.InternalName = $"__{destination.ImportType.Replace(".", "")}_import";
                }

                // Both import types get the same icon; only the names depend on the type.
                if (string.IsNullOrEmpty(destination.IconName))
                {
                    destination.IconName = "file-text-o";
                }
            }
        }

        // A null source returns before AfterMapping, so no defaults are applied and the caller
        // gets null.
        protected override global::MelnoTec.ERP.Connection.MgmtImportConfiguration Map(global::MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            // Enums and each element of FieldConfig and ImportFields go through the mapper; the
            // arrays are rebuilt in source order, so the result never shares an array instance
            // with the source.
            var result = new global::MelnoTec.ERP.Connection.MgmtImportConfiguration
            {
                ImportType = source.ImportType,
                InternalName = source.InternalName,
                DisplayName = source.DisplayName,
                IsActiveExpression = source.IsActiveExpression,
                DisplayNameConfig = source.DisplayNameConfig,
                ImportConfigJson = source.ImportConfigJson,
                FileKeyField = source.FileKeyField,
                FileKeyExpression = source.FileKeyExpression,
                DBKeyField = source.DBKeyField,
                DBKeyExpression = source.DBKeyExpression,
                FileConflictType = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtImportFileConflictType, global::MelnoTec.ERP.Connection.MgmtImportFileConflictType>(source.FileConflictType),
                DBConflictType = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtImportDBConflictType, global::MelnoTec.ERP.Connection.MgmtImportDBConflictType>(source.DBConflictType),
                FieldConfig = source.FieldConfig?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration, global::MelnoTec.ERP.Connection.FieldImportConfiguration>(a)).ToArray(),
                ImportFields = source.ImportFields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtImportField, global::MelnoTec.ERP.Connection.MgmtImportField>(a)).ToArray(),
                IconName = source.IconName,
            };
            // This runs only after every member has been copied into result, so the empty checks
            // in AfterMapping see the server's values.
            AfterMapping(source, result, mapper);
            return result;
        }
    }

    [GeneratedMapper(typeof(MgmtImportConfiguration), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration))]
    internal partial class MgmtImportConfigurationMapper1 : TypeMapperBase<MgmtImportConfiguration, MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration>
    {
        /// <summary>
        /// There is no AfterMapping step here, so defaults filled in on the way in are sent back as
        /// if the server had supplied them; ImportName and IsReadOnly of the local type are never
        /// read.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration Map(global::MelnoTec.ERP.Connection.MgmtImportConfiguration source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration
            {
                ImportType = source.ImportType,
                ImportConfigJson = source.ImportConfigJson,
                FileKeyField = source.FileKeyField,
                FileKeyExpression = source.FileKeyExpression,
                DBKeyField = source.DBKeyField,
                DBKeyExpression = source.DBKeyExpression,
                FileConflictType = mapper.Map<global::MelnoTec.ERP.Connection.MgmtImportFileConflictType, global::MelnoTec.ERP.Connection.ServerV2.MgmtImportFileConflictType>(source.FileConflictType),
                DBConflictType = mapper.Map<global::MelnoTec.ERP.Connection.MgmtImportDBConflictType, global::MelnoTec.ERP.Connection.ServerV2.MgmtImportDBConflictType>(source.DBConflictType),
                FieldConfig = source.FieldConfig?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.FieldImportConfiguration, global::MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration>(a)).ToArray(),
                ImportFields = source.ImportFields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtImportField, global::MelnoTec.ERP.Connection.ServerV2.MgmtImportField>(a)).ToArray(),
                IconName = source.IconName,
                InternalName = source.InternalName,
                DisplayName = source.DisplayName,
                DisplayNameConfig = source.DisplayNameConfig,
                IsActiveExpression = source.IsActiveExpression,
            };
        }
    }
}
