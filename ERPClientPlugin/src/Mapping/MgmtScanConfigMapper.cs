/*
 * Clones a MgmtScanConfig by copying its eleven properties into a new instance, among them
 * TemplateFile, the barcode settings and ExtendedConfiguration; a null source gives null.
 */
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region MgmtScanConfig

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(MgmtScanConfig), typeof(MgmtScanConfig))]
    class MgmtScanConfigMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<MgmtScanConfig, MgmtScanConfig>
    {
        protected override MgmtScanConfig Map(MgmtScanConfig source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            // Every value, ExtendedConfiguration included, is assigned as it is, so if it is a
            // reference type the copy and the source share it. Properties not listed stay at their
            // defaults.
            return new MgmtScanConfig()
            {
                TemplateFile = source.TemplateFile,
                IsActive = source.IsActive,
                SkipPage = source.SkipPage,
                CreateEntry = source.CreateEntry,
                ServerTemplate = source.ServerTemplate,
                FieldName = source.FieldName,
                State = source.State,
                IsReadOnly = source.IsReadOnly,
                ExtendedConfiguration = source.ExtendedConfiguration,
                Barcode = source.Barcode,
                BarcodeRegex = source.BarcodeRegex,
            };
        }
    }
    #endregion //MgmtScanConfig
}
