using System.Linq;
using System.Reflection;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevGP;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// The DATEV business partner export's fields (DatevGPFormatExportType) as a new export configuration
    /// takes them (ExportField.ToConfig, as ExportTypeDefinition.ToConfig calls it; the definition itself
    /// lists export types that need WPF, so the field list is read directly): the DMS fields its header
    /// settings are read from by default.
    /// </summary>
    public class DatevGPExportTests
    {
        [Fact]
        public void ANewConfiguration_ReadsTheAccountLengthFromTheAccountLengthDmsField()
        {
            var fields = ((ExportField[])typeof(DatevGPFormatExportType).GetField("Fields", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                .Select(f => f.ToConfig(null)).ToArray();

            Assert.Equal(DatevFormatExportType.BEZ_KONTENRLAENGE_FIELD, fields.Single(f => f.Name == DatevGPFormatExportType.LEDGER_ACCOUNT_LENGTH).DMSField);
            Assert.NotEqual(DatevFormatExportType.BEZ_KONTENRLAENGE_FIELD, fields.Single(f => f.Name == DatevGPFormatExportType.FY_BEGIN_FIELD).DMSField);
        }
    }
}
