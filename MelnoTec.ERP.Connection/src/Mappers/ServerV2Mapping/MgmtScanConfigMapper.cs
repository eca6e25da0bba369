/*
 * Copies a local MgmtScanConfig into a new ServerV2.MgmtScanConfig. Every field is assigned
 * directly except State, which the shared IMapper converts to its ServerV2 type. There are no
 * collections, so no per-element mapping happens.
 */
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
	/// <summary>
	/// This mapper maps "<see cref="MgmtScanConfig"/> => <see cref="MelnoTec.ERP.Connection.ServerV2.MgmtScanConfig"/>"
	/// </summary>
	[GeneratedMapper(typeof(MgmtScanConfig), typeof(ServerV2.MgmtScanConfig))]
	internal class MgmtScanConfigMapper : TypeMapperBase<MgmtScanConfig, ServerV2.MgmtScanConfig>
	{
		protected override ServerV2.MgmtScanConfig Map(MgmtScanConfig source, IMapper mapper)
		{
			// A null config yields null, not a config with default values.
			if (source == null) 
				return null;
			return new ServerV2.MgmtScanConfig() 
			{
				TemplateFile = source.TemplateFile,
				IsActive = source.IsActive,
				SkipPage = source.SkipPage,
				CreateEntry = source.CreateEntry,
				FieldName = source.FieldName,
				State = mapper.Map<MgmtChangeState, ServerV2.MgmtChangeState>(source.State),
				IsReadOnly = source.IsReadOnly,
				ExtendedConfiguration = source.ExtendedConfiguration,
				ServerTemplate = source.ServerTemplate,
				BarcodeRegex = source.BarcodeRegex,
				Barcode = source.Barcode,
			};
		}
	}
}
