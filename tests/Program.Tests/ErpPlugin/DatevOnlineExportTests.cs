using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelnoTec.DATEVconnect;
using MelnoTec.DATEVconnect.DatevDataTypes;
using MelnoTec.DATEVconnect.TypeWrapper;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnline.DatevConnect;
using MelveVoCommon.DatevOnlineExport;
using Program.Tests.DATEV;
using Program.Tests.PluginBase;
using Xunit;
using Type = MelnoTec.DATEVconnect.TypeWrapper.Type;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// The ERP plug-in's DATEV online export (DatevOnlineConnectExporter): its archives reach the
    /// host as IDatevExportArchive (ExportArchiveWrapper), whose GetFiles the host uploads with 015
    /// to the DATEV stand-in, as the desktop client's DatevConnect.performUpload does.
    /// </summary>
    [Collection("DATEV")]
    public class DatevOnlineExportTests
    {
        /// <summary>
        /// The fixture is shared through the "DATEV" collection, and the tests read the upload jobs
        /// it recorded.
        /// </summary>
        private readonly StandInFixture m_standIn;

        public DatevOnlineExportTests(StandInFixture standIn)
        {
            m_standIn = standIn;
        }

        /// <summary>
        /// Builds an incoming invoice (IsEK) with one part per amount, account 3400 at 19 % tax.
        /// Amount is the sum of the parts, so 100.0 and 19.0 give 119.0 with two parts. Id and
        /// FileId share the same value.
        /// </summary>
        private static ExportLedger Invoice(string id, string invoiceId, DateTime date, params double[] lines)
        {
            var ledger = new ExportLedger { Id = id, FileId = id, IsEK = true, Amount = lines.Sum(), BookingPeriod = "2024-03", CurrenyCode = "EUR", Date = date, InvoiceId = invoiceId, BPName = "Lieferant GmbH" };
            foreach (double line in lines)
                ledger.Parts.Add(new ExportLedgerPart { Amount = line, AccountNo = 3400, Tax = 19, BookingText = "Ware" });
            return ledger;
        }

        [Fact]
        public async Task ArchiveOfIncomingInvoices_IsUploadedAndEveryBookingLineTaken()
        {
            var archive = new ExportArchive { Date = DateTime.Now, ClientId = 1, ConsultantId = 1001, BookingPeriod = "2024-03", Folder = "Rechnungseingang", IsIncomingInvoice = true, LedgerAccountLength = 4 };
            archive.Ledger.Add(Invoice("F1", "RE-4711", new DateTime(2024, 3, 5), 100.0, 19.0));
            archive.Ledger.Add(Invoice("F2", "RE-4712", new DateTime(2024, 3, 18), 59.5));
            // There is no DMS connection here, and the upload is expected to hold only
            // document.xml plus one export file per ledger.
            IDatevExportArchive upload = new ExportArchiveWrapper(archive, null);

            IDatevImportFile[] files = upload.GetFiles().ToArray();
            var messages = new RecordingMessageHandler();
            // Each file is copied field by field, so the handler gets exactly the name, content
            // and size the wrapper produced.
            ProcessOutput output = await new DatevProcessHandler(new MemoryTokenSafe(), messages, new FollowRedirectBrowser(), new GermanTexts(), false)
                .PerformUpload(true, upload.ClientId, upload.ConsultantId, upload.IsIncomingInvoice,
                    files.Select(f => new DatevImportFile { FileName = f.FileName, FileContent = f.FileContent, FileSize = f.FileSize }),
                    upload.LedgerAccountLength, upload.BookingPeriod, upload.Folder, 0, 1);

            Assert.True(output.ProcessSuccessful);
            Assert.Equal(Transferstatus.Successfully, output.ProcessStatus.Status);
            // The job is looked up by the process id the upload returned, not by its position.
            DatevServer.Job job = m_standIn.Server.Jobs[output.ProcessStatus.Id];
            Assert.Equal("accountsPayableLedgerImport", job.ImportType);
            // Order matters: document.xml comes first, then one export file per ledger in ledger
            // order.
            Assert.Equal(new[] { "document.xml", archive.Ledger[0].GetExportFilename(string.Empty), archive.Ledger[1].GetExportFilename(string.Empty) }, job.Files.Select(f => f.Name));
            // The count in each message follows that ledger's part count: F1 has two lines and F2
            // has one.
            Assert.Contains(messages.Entries, e => e.FileName == archive.Ledger[0].GetExportFilename(string.Empty) && e.Text == "2 Buchungssatz/-sätze übernommen.");
            Assert.Contains(messages.Entries, e => e.FileName == archive.Ledger[1].GetExportFilename(string.Empty) && e.Text == "1 Buchungssatz/-sätze übernommen.");
            Assert.DoesNotContain(messages.Entries, e => e.Type == Type.Error);
        }

        [Fact]
        public void AnInvoicesDocument_IsAttachedWithJustItsOwnBytes()
        {
            // The DMS reports no size for the document, so the download buffer grows past its content.
            var link = new FakeConnectionLink();
            var content = Encoding.ASCII.GetBytes("%PDF-1.4 Rechnung RE-4711");
            // The entry's Id matches the ledger's FileId "F1", and no size is set.
            link.Answer("GetFiles", new[] { new FileDataInfo { Id = "F1", Name = "RE-4711.pdf" } });
            link.Answers["DownloadToStreamFile"] = new ConnectionActionResult { Data = new MemoryStream(content) };
            var ledger = Invoice("F1", "RE-4711", new DateTime(2024, 3, 5), 100.0);
            ledger.FileName = "RE-4711.pdf";
            var archive = new ExportArchive { Date = DateTime.Now, ClientId = 1, ConsultantId = 1001, BookingPeriod = "2024-03", Folder = "Rechnungseingang", IsIncomingInvoice = true, LedgerAccountLength = 4 };
            archive.Ledger.Add(ledger);

            IDatevImportFile[] files = new ExportArchiveWrapper(archive, MelveVoConnection.OpenConnection(link, new Uri("https://dms.example/"))).GetFiles().ToArray();

            var document = files.Single(f => f.FileName == ledger.GetDocumentFilename(string.Empty));
            var uploaded = new MemoryStream();
            document.FileContent.CopyTo(uploaded);
            // The whole array is compared, so any bytes left over past the content in the download
            // buffer would fail this.
            Assert.Equal(content, uploaded.ToArray());
        }

        [Fact]
        public void LedgerBeyondDatevsLimits_IsRefusedBeforeTheExport()
        {
            var ledger = Invoice("F3", "RE-4713", new DateTime(2024, 3, 20), 10.0);
            // Sixteen characters is enough for Check to refuse PartyId, and the message has to
            // name the field.
            ledger.PartyId = new string('7', 16);

            Assert.False(ledger.Check(out string message));
            Assert.Contains("PartyId", message);
        }
    }
}
