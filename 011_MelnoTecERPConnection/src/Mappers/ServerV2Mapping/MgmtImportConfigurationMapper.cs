using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration), typeof(MgmtImportConfiguration), IgnoredMembers = new[] { "ImportName", "IsReadOnly" })]
    internal partial class MgmtImportConfigurationMapper : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration, MgmtImportConfiguration>
    {
        // Runs after the generated member copy, so it only fills gaps the server left empty and
        // never overwrites a value it sent. ImportName and IsReadOnly are excluded from that copy.
        private void AfterMapping(ServerV2.MgmtImportConfiguration source, MgmtImportConfiguration destination, IMapper mapper)
        {
            // Exact, case-sensitive match: ".CSV" or "csv" gets no defaults.
            if ((destination.ImportType == ".csv") || (destination.ImportType == ".vcf"))
            {
                if (string.IsNullOrEmpty(destination.DisplayName))
                {
                    destination.DisplayName = $"Datenimport ({destination.ImportType})";
                }

                if (string.IsNullOrEmpty(destination.DisplayNameConfig))
                {
                    // ".vcf" becomes "VCF-Import".
                    destination.DisplayNameConfig = $"{destination.ImportType.ToUpper().Replace(".", "")}-Import";
                }

                if (string.IsNullOrEmpty(destination.InternalName))
                {
                    // ".csv" becomes "__csv_import".
                    destination.InternalName = $"__{destination.ImportType.Replace(".", "")}_import";
                }

                if (string.IsNullOrEmpty(destination.IconName))
                {
                    destination.IconName = "file-text-o";
                }
            }
        }
    }

    [GeneratedMapper(typeof(MgmtImportConfiguration), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration))]
    internal partial class MgmtImportConfigurationMapper1 : TypeMapperBase<MgmtImportConfiguration, MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration>
    {
    }
}
