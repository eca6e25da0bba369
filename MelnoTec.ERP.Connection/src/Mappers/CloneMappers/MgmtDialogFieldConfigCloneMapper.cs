/*
 * Copies an MgmtDialogFieldConfig by assigning Key, Value and Type to a new instance. A null
 * source gives back null rather than an empty config.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(MgmtDialogFieldConfig), typeof(MgmtDialogFieldConfig))]
    internal class MgmtDialogFieldConfigCloneMapper : TypeMapperBase<MgmtDialogFieldConfig, MgmtDialogFieldConfig>
    {
        protected override MgmtDialogFieldConfig Map(MgmtDialogFieldConfig source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new MgmtDialogFieldConfig();
            returnValue.Key = source.Key;
            returnValue.Value = source.Value;
            returnValue.Type = source.Type;
            return returnValue;
        }
    }
}
