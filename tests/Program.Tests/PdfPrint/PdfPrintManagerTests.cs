using System.Drawing.Printing;
using System.Linq;
using MelnoTec.PDF.Print;
using Xunit;

namespace Program.Tests.PdfPrint
{
    public class PdfPrintManagerTests
    {
        [Fact]
        public void ListsPrintersAndDescribesOne()
        {
            var printers = PdfPrintManager.Instance.AvailablePrinters.ToList();
            var first = printers.FirstOrDefault();

            // No name means the system default printer; on a machine with no printer the list is
            // empty and the default has no name.
            var info = PdfPrintManager.Instance.GetPrinterInfo(first);

            if (first == null)
                Assert.True(string.IsNullOrEmpty(info.Name));
            else
                Assert.Equal(first, info.Name);
        }

        [Fact]
        public void MapsDuplexModesToThePrinterValues()
        {
            Assert.Equal(Duplex.Default, ((PrintDuplexMode?)null).ToWindows());
            Assert.Equal(Duplex.Simplex, ((PrintDuplexMode?)PrintDuplexMode.Simplex).ToWindows());
            // Short-edge binding is DMDUP_HORIZONTAL, long-edge binding DMDUP_VERTICAL.
            Assert.Equal(Duplex.Horizontal, ((PrintDuplexMode?)PrintDuplexMode.DuplexShortEdge).ToWindows());
            Assert.Equal(Duplex.Vertical, ((PrintDuplexMode?)PrintDuplexMode.DuplexLongEdge).ToWindows());
        }
    }
}
