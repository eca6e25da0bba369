/*
 * Copies a ServerV2.MgmtScanConfig into a new local MgmtScanConfig. Only State goes through the
 * shared IMapper; the other ten fields are assigned directly. The order differs from
 * MgmtScanConfigMapper, but both mappers assign the same eleven fields.
 */
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MelnoTec.ERP.Connection.ServerV2.MgmtScanConfig"/> => <see cref="MgmtScanConfig"/>"
	/// </summary>
	[GeneratedMapper(typeof(ServerV2.MgmtScanConfig), typeof(MgmtScanConfig))]
	internal class MgmtScanConfigMapper1 : TypeMapperBase<ServerV2.MgmtScanConfig, MgmtScanConfig>
	{
		protected override MgmtScanConfig Map(ServerV2.MgmtScanConfig source, IMapper mapper)
		{
			// A null config yields null, not a config with default values.
			if (source == null) 
				return null;
			return new MgmtScanConfig() 
			{
				TemplateFile = source.TemplateFile,
				IsActive = source.IsActive,
				SkipPage = source.SkipPage,
				CreateEntry = source.CreateEntry,
				ServerTemplate = source.ServerTemplate,
				FieldName = source.FieldName,
				State = mapper.Map<ServerV2.MgmtChangeState, MgmtChangeState>(source.State),
				IsReadOnly = source.IsReadOnly,
				ExtendedConfiguration = source.ExtendedConfiguration,
				Barcode = source.Barcode,
				BarcodeRegex = source.BarcodeRegex,
			};
		}
	}
}
