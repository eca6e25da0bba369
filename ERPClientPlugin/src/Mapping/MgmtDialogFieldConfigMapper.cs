/*
 * Clones a MgmtDialogFieldConfig into a new instance with the same Key, Value and Type, so setting
 * properties on the copy leaves the original unchanged; a null source gives null.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region MgmtDialogFieldConfig

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(MgmtDialogFieldConfig), typeof(MgmtDialogFieldConfig))]
    class MgmtDialogFieldConfigMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<MgmtDialogFieldConfig, MgmtDialogFieldConfig>
    {
        protected override MgmtDialogFieldConfig Map(MgmtDialogFieldConfig source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            return new MgmtDialogFieldConfig()
            {
                Key = source.Key,
                Value = source.Value,
                Type = source.Type,
            };
        }
    }
    #endregion //MgmtDialogFieldConfig
}
