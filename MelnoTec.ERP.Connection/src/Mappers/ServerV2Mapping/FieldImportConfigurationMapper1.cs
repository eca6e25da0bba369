/*
 * Converts a ServerV2 FieldImportConfiguration back into this library's type, the reverse of
 * FieldImportConfigurationMapper, by copying TableField, FieldName and Expression; a null source
 * gives null.
 */
using MelnoTec.Mapping.Abstractions;

#nullable enable

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration), typeof(FieldImportConfiguration))]
internal class FieldImportConfigurationMapper1
    : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration, FieldImportConfiguration>
{
    protected override FieldImportConfiguration? Map(MelnoTec.ERP.Connection.ServerV2.FieldImportConfiguration? source, IMapper mapper)
    {
        if (source is null)
            return null;

        // The member list matches FieldImportConfigurationMapper, so these three values survive a
        // round trip through both mappers.
        return new FieldImportConfiguration
        {
            TableField = source.TableField,
            FieldName = source.FieldName,
            Expression = source.Expression,
        };
    }
}
