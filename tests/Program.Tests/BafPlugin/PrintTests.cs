using System.Text.Json;
using Xunit;
using Pdf = MelnoTec.PDF.Print;

namespace Program.Tests.BafPlugin
{
    /// <summary>
    /// Printing for a hosted web app: the print options the page sends (JSON, enum values by their
    /// wire names) become the options of the PDF printer (001).
    /// </summary>
    public class PrintTests
    {
        [Fact]
        public void ThePagesPrintOptionsBecomeThePdfPrintersOptions()
        {
            var options = JsonSerializer.Deserialize<MelnoTec.BAF.PrintOptions>(
                "{\"printerName\":\"Office\",\"orientation\":\"landscape\",\"scaleMode\":\"custom\",\"scale\":0.5,\"duplexMode\":\"longEdge\",\"copies\":2,\"pages\":[1,3]}");

            var pdf = PrintConversions.ToPdfPrintOptions(options);

            Assert.Equal("Office", pdf.PrinterName);
            Assert.Equal(Pdf.PrintOrientation.Landscape, pdf.Orientation);
            Assert.Equal(Pdf.PrintScaleMode.CustomScale, pdf.ScaleMode);
            Assert.Equal(0.5f, pdf.Scale);
            Assert.Equal(Pdf.PrintDuplexMode.DuplexLongEdge, pdf.DuplexMode);
            Assert.Equal((ushort)2, pdf.Copies);
            Assert.Equal(new[] { 1, 3 }, pdf.Pages);

            // Left out, the duplex mode stays the printer's own and the orientation is automatic.
            var plain = PrintConversions.ToPdfPrintOptions(JsonSerializer.Deserialize<MelnoTec.BAF.PrintOptions>("{}"));
            Assert.Null(plain.DuplexMode);
            Assert.Equal(Pdf.PrintOrientation.Auto, plain.Orientation);
            Assert.Equal((ushort)1, plain.Copies);
        }
    }
}
