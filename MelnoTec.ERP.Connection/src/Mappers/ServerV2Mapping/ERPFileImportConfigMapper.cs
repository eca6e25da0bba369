/*
 * Converts a ServerV2 file import config into the connection-side config. Type, Name and Config
 * are copied directly, FilenameRegex is excluded from the generated mapping, and each import field
 * is converted through the shared mapper. After the object is built, AfterMapping applies a
 * fallback: when no import fields came through, it creates them from the plain FieldList names.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPFileImportConfig), typeof(Connection.ERPFileImportConfig), IgnoredMembers = [nameof(ERPFileImportConfig.FilenameRegex)])]
internal partial class ERPFileImportConfigMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPFileImportConfig, global::MelnoTec.ERP.Connection.ERPFileImportConfig>
{
    // Manual Mapping
    private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.ERPFileImportConfig source, Connection.ERPFileImportConfig destination, IMapper mapper)
    {
        // Maps ImportFields again in the same way Map did, so the fallback check below works on a
        // freshly mapped array.
        destination.ImportFields = source.ImportFields?.Select(f => mapper.Map<MelnoTec.ERP.Connection.ServerV2.ERPImportField, Connection.ERPImportField>(f)).ToArray();
        // The fallback applies when the mapped array is null or empty. For example, if
        // ImportFields is null and FieldList is ["Id","Amount"], the result is two fields whose
        // InternalName and DisplayName both equal the name.
        if (destination.ImportFields == null || !destination.ImportFields.Any())
        {
            if (source.FieldList != null && source.FieldList.Any())
            {
                destination.ImportFields = source.FieldList.Select(f => new Connection.ERPImportField { InternalName = f, DisplayName = f }).ToArray();
            }
        }
    }

    protected override global::MelnoTec.ERP.Connection.ERPFileImportConfig Map(global::MelnoTec.ERP.Connection.ServerV2.ERPFileImportConfig source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        // A null source returns null before AfterMapping can run.
        if (source is null)
            return null;

        var result = new global::MelnoTec.ERP.Connection.ERPFileImportConfig
        {
            Type = source.Type,
            Name = source.Name,
            Config = source.Config,
            ImportFields = source.ImportFields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPImportField, global::MelnoTec.ERP.Connection.ERPImportField>(a)).ToArray(),
        };
        // This must come after the initializer, because AfterMapping overwrites ImportFields.
        AfterMapping(source, result, mapper);
        return result;
    }
}
