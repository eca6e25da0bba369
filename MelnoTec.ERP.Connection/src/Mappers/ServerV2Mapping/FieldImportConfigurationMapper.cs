/*
 * Converts this library's FieldImportConfiguration into the ServerV2 type by copying TableField,
 * FieldName and Expression one to one; a null source gives null.
 */
using MelnoTec.Mapping.Abstractions;

#nullable enable

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(FieldImportConfiguration), typeof(MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration))]
internal class FieldImportConfigurationMapper
    : TypeMapperBase<FieldImportConfiguration, MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration>
{
    protected override MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration? Map(FieldImportConfiguration? source, IMapper mapper)
    {
        if (source is null)
            return null;

        // Any other destination member keeps its default value, so a new member must be added here
        // and in FieldImportConfigurationMapper1.
        return new MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration
        {
            TableField = source.TableField,
            FieldName = source.FieldName,
            Expression = source.Expression,
        };
    }
}
