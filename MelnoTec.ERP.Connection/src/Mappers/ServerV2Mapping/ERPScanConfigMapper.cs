/*
 * Copies a server scan configuration into the client one. Every member is a direct copy except
 * Field, whose dialog field is handed to the shared mapper for the server-to-client dialog field
 * pair. The scan profile mapper requests this pair for each entry in its Configs array.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPScanConfig), typeof(Connection.ERPScanConfig))]
internal partial class ERPScanConfigMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPScanConfig, global::MelnoTec.ERP.Connection.ERPScanConfig>
{
    protected override global::MelnoTec.ERP.Connection.ERPScanConfig Map(global::MelnoTec.ERP.Connection.ServerV2.ERPScanConfig source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ERPScanConfig
        {
            // Only Field calls the shared mapper, and it does so even when source.Field is null,
            // so whatever that mapping returns for null lands in Field.
            Id = source.Id,
            TemplateFile = source.TemplateFile,
            IsActive = source.IsActive,
            SkipPage = source.SkipPage,
            CreateEntry = source.CreateEntry,
            DoOCR = source.DoOCR,
            Field = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPDialogField, global::MelnoTec.ERP.Connection.ERPDialogField>(source.Field),
            ScanRef = source.ScanRef,
            ExtendedConfiguration = source.ExtendedConfiguration,
            ApplicationRootDir = source.ApplicationRootDir,
            Barcode = source.Barcode,
            BarcodeRegex = source.BarcodeRegex,
        };
    }
}
