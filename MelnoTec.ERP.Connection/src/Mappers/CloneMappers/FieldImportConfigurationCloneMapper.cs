/*
 * Copies a FieldImportConfiguration by assigning TableField, FieldName and Expression to a new
 * instance.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(FieldImportConfiguration), typeof(FieldImportConfiguration))]
    internal class FieldImportConfigurationCloneMapper : TypeMapperBase<FieldImportConfiguration, FieldImportConfiguration>
    {
        protected override FieldImportConfiguration Map(FieldImportConfiguration source, IMapper mapper)
        {
            // A null source gives back null rather than an empty configuration.
            if (source == null) {
                return null;
            }
            var returnValue = new FieldImportConfiguration();
            returnValue.TableField = source.TableField;
            returnValue.FieldName = source.FieldName;
            returnValue.Expression = source.Expression;
            return returnValue;
        }
    }
}
