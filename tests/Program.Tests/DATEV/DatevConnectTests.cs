using MelnoTec.DATEVconnect;
using MelnoTec.DATEVconnect.DatevDataTypes;
using MelnoTec.DATEVconnect.TypeWrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Type = MelnoTec.DATEVconnect.TypeWrapper.Type;

namespace Program.Tests.DATEV
{
    /// <summary>
    /// 015's jobs against the DATEV stand-in, called as the desktop client (017) calls them.
    /// </summary>
    [Collection("DATEV")]
    public class DatevConnectTests
    {
        private const int MB = 1024 * 1024;
        private readonly StandInFixture m_standIn;
        private readonly GermanTexts m_tr = new GermanTexts();

        public DatevConnectTests(StandInFixture standIn)
        {
            m_standIn = standIn;
        }

        private RequestHandler NewRequestHandler(MemoryTokenSafe safe, FollowRedirectBrowser browser)
        {
            return new RequestHandler(true, new RecordingMessageHandler(), browser, safe, false, m_tr);
        }

        private static string Ledger(string invoiceId, string date, string amount)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<LedgerImport xmlns=\"http://xml.datev.de/bedi/tps/ledger/v050\" version=\"5.0\">"
                + "<consolidate consolidatedAmount=\"" + amount + "\" consolidatedDate=\"" + date + "\" consolidatedInvoiceId=\"" + invoiceId + "\" consolidatedCurrencyCode=\"EUR\">"
                + "<accountsPayableLedger><date>" + date + "</date><amount>" + amount + "</amount><accountNo>3400</accountNo>"
                + "<invoiceId>" + invoiceId + "</invoiceId><currencyCode>EUR</currencyCode></accountsPayableLedger>"
                + "</consolidate></LedgerImport>";
        }

        /// <summary>
        /// A month's incoming invoices as the ERP export builds them: the document set, one
        /// invoice document and two ledger files.
        /// </summary>
        private static Dictionary<string, byte[]> PayablesOfMarch(string secondLedgerDate = "2024-03-18", string firstLedgerDate = "2024-03-05")
        {
            string document = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<archive xmlns=\"http://xml.datev.de/bedi/tps/document/v05.0\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" version=\"5.0\"><content>"
                + "<document><extension xsi:type=\"File\" name=\"rechnung-4711.pdf\"/><extension xsi:type=\"accountsPayableLedger\" datafile=\"ledger-4711.xml\"/></document>"
                + "<document><extension xsi:type=\"accountsPayableLedger\" datafile=\"ledger-4712.xml\"/></document>"
                + "</content></archive>";
            return new Dictionary<string, byte[]>
            {
                ["document.xml"] = Encoding.UTF8.GetBytes(document),
                ["rechnung-4711.pdf"] = Encoding.ASCII.GetBytes("%PDF-1.4\n% Rechnung 4711\n%%EOF\n"),
                ["ledger-4711.xml"] = Encoding.UTF8.GetBytes(Ledger("4711", firstLedgerDate, "119.00")),
                ["ledger-4712.xml"] = Encoding.UTF8.GetBytes(Ledger("4712", secondLedgerDate, "59.50"))
            };
        }

        private static DatevImportFile[] ImportFiles(Dictionary<string, byte[]> files)
        {
            return files.Select(f => new DatevImportFile { FileName = f.Key, FileContent = new MemoryStream(f.Value), FileSize = f.Value.Length }).ToArray();
        }

        [Fact]
        public async Task Login_InTheBrowser_StoresTokensAndUser()
        {
            var safe = new MemoryTokenSafe();
            var browser = new FollowRedirectBrowser();

            await NewRequestHandler(safe, browser).LoginRequest();

            Assert.StartsWith(m_standIn.Server.BaseAddress + "/openidsandbox/authorize?", Assert.Single(browser.Visited));
            Assert.False(String.IsNullOrEmpty(safe.GetAccessToken()));
            Assert.False(String.IsNullOrEmpty(safe.GetRefreshToken()));
            DatevConnectionStatus status = NewRequestHandler(safe, browser).GetConnectionStatus(safe);
            Assert.True(status.IsConnected);
            Assert.Equal("Erika Mustermann", status.AuthenticatedAs);
            Assert.NotNull(status.FirstConnect);
        }

        [Fact]
        public async Task RefreshAndRevoke_RunOutTokenIsRenewed_RevokedTokensAreRefused()
        {
            var safe = new MemoryTokenSafe();
            var browser = new FollowRedirectBrowser();
            RequestHandler handler = NewRequestHandler(safe, browser);
            await handler.LoginRequest();
            string firstAccessToken = safe.GetAccessToken();
            string firstRefreshToken = safe.GetRefreshToken();

            // The access token has run out: the next request refreshes it first.
            safe.SetExpirationDates(DateTime.Now.AddMinutes(-1), safe.GetRefreshExpiration());
            DatevClient[] clients = await handler.GetClients();
            Assert.Equal(1001, Assert.Single(clients).ConsultantNumber);
            Assert.NotEqual(firstAccessToken, safe.GetAccessToken());
            Assert.NotEqual(firstRefreshToken, safe.GetRefreshToken());

            // As the settings page revokes: both tokens, then the logout in the browser.
            Assert.True(RequestHandler.RevokeAccessToken(true, safe.GetAccessToken()));
            Assert.True(RequestHandler.RevokeRefreshToken(true, safe.GetRefreshToken()));
            await handler.DatevLogout();
            Assert.StartsWith(m_standIn.Server.BaseAddress + "/openidsandbox/endsession?", browser.Visited.Last());

            RequestHandler later = NewRequestHandler(safe, browser);
            later.InitializeApiClient(safe.GetAccessToken(), safe.GetRefreshToken());
            var error = await Assert.ThrowsAsync<DatevException>(() => later.GetClients());
            Assert.Equal(DatevExceptionType.RefreshTokenAlreadyUsed, error.Type);
            Assert.False(later.GetConnectionStatus(safe).IsConnected);
        }

        [Fact]
        public async Task PerformUpload_MonthOfPayables_IsProcessedAndProtocolled()
        {
            var safe = new MemoryTokenSafe();
            var messages = new RecordingMessageHandler();
            Dictionary<string, byte[]> files = PayablesOfMarch();

            ProcessOutput output = await new DatevProcessHandler(safe, messages, new FollowRedirectBrowser(), m_tr, false)
                .PerformUpload(true, 1, 1001, true, ImportFiles(files), 4, "2024-03", "Rechnungseingang", 0, 1);

            Assert.True(output.ProcessSuccessful);
            Assert.Equal(Transferstatus.Successfully, output.ProcessStatus.Status);
            DatevServer.Job job = m_standIn.Server.Jobs[output.ProcessStatus.Id];
            Assert.Equal("accountsPayableLedgerImport", job.ImportType);
            Assert.Equal(files.Keys, job.Files.Select(f => f.Name));
            Assert.Equal(files.Values, job.Files.Select(f => f.Content));
            Assert.Contains(messages.Entries, e => e.FileName == "ledger-4712.xml" && e.Type == Type.Information && e.Text == "1 Buchungssatz/-sätze übernommen.");
            Assert.Contains(messages.Entries, e => e.FileName == "rechnung-4711.pdf" && e.Text == "Beleg übernommen.");
            Assert.DoesNotContain(messages.Entries, e => e.Type == Type.Error);
        }

        [Theory]
        [InlineData("2024-03-05", "2024-04-02", Transferstatus.PartlyProcessed, true)]
        [InlineData("2024-04-01", "2024-04-02", Transferstatus.NotProcessed, false)]
        public async Task PerformUpload_EntriesOutsideTheMonth_StatusFollowsFromTheFiles(string firstDate, string secondDate, Transferstatus expected, bool successful)
        {
            var messages = new RecordingMessageHandler();

            ProcessOutput output = await new DatevProcessHandler(new MemoryTokenSafe(), messages, new FollowRedirectBrowser(), m_tr, false)
                .PerformUpload(true, 1, 1001, true, ImportFiles(PayablesOfMarch(secondDate, firstDate)), 4, "2024-03", "Rechnungseingang", 0, 1);

            Assert.Equal(expected, output.ProcessStatus.Status);
            Assert.Equal(successful, output.ProcessSuccessful);
            Assert.Contains(messages.Entries, e => e.FileName == "ledger-4712.xml" && e.Type == Type.Error
                && e.Text == "Das Belegdatum 2024-04-02 liegt nicht im Buchungsmonat 2024-03.");
        }

        [Theory]
        [InlineData(1, 20 * MB, DatevExceptionType.FileToLarge)]
        [InlineData(8, 19 * MB, DatevExceptionType.SumOfFilesToLarge)]
        public async Task PerformUpload_OverTheSizeLimits_IsRefusedBeforeLogin(int count, int size, DatevExceptionType expected)
        {
            var safe = new MemoryTokenSafe();
            var browser = new FollowRedirectBrowser();
            var files = Enumerable.Range(1, count).Select(i => new DatevImportFile { FileName = "beleg" + i + ".pdf", FileContent = Stream.Null, FileSize = size }).ToArray();

            var error = await Assert.ThrowsAsync<DatevException>(() => new DatevProcessHandler(safe, new RecordingMessageHandler(), browser, m_tr, false)
                .PerformUpload(true, 1, 1001, true, files, 4, "2024-03", "Rechnungseingang", 0, 1));

            Assert.Equal(expected, error.Type);
            Assert.Empty(browser.Visited);
            Assert.Null(safe.GetAccessToken());
        }

        [Theory]
        [InlineData("2022-03", 4, DatevExceptionType.NoFittingFiscalYear)]
        [InlineData("2024-03", 5, DatevExceptionType.WrongAccountLength)]
        public async Task PerformUpload_ClientDoesNotFit_IsRefusedBeforeAJob(string bookingPeriod, int accountLength, DatevExceptionType expected)
        {
            int jobs = m_standIn.Server.Jobs.Count;

            var error = await Assert.ThrowsAsync<DatevException>(() => new DatevProcessHandler(new MemoryTokenSafe(), new RecordingMessageHandler(), new FollowRedirectBrowser(), m_tr, false)
                .PerformUpload(true, 1, 1001, true, ImportFiles(PayablesOfMarch()), accountLength, bookingPeriod, "Rechnungseingang", 0, 1));

            Assert.Equal(expected, error.Type);
            Assert.Equal(bookingPeriod, error.GetDetail(DatevExceptionDetails.FiscalYear));
            Assert.Equal(jobs, m_standIn.Server.Jobs.Count);
        }

        [Theory]
        [InlineData(2, Transferstatus.Successfully, "2: Die Datenübertragung wurde erfolgreich abgeschlossen.")]
        [InlineData(4, Transferstatus.PartlyProcessed, "4: Die Datenübertragen wurde nur teilweise bearbeitet. Fehler sind aufgetreten die überprüft werden müssen.")]
        [InlineData(9, Transferstatus.NotFinalized, "0: Die Datenübertragung ist noch offen und nicht abgeschlossen.")]
        public void ProcessStatus_Code_GivesTransferstatusAndGermanText(int code, Transferstatus expected, string text)
        {
            var status = new ProcessStatusWrapper(new DatevProcessStatus { Id = "job", Status = code });

            Assert.Equal(expected, status.Status);
            Assert.Equal(text, status.GetMessage(m_tr));
        }

        [Fact]
        public async Task Request_UnknownJob_GivesNotFoundWithGermanText()
        {
            var safe = new MemoryTokenSafe();
            var messages = new RecordingMessageHandler();
            var handler = new RequestHandler(true, messages, new FollowRedirectBrowser(), safe, false, m_tr);
            await handler.LoginRequest();

            var error = await Assert.ThrowsAsync<DatevException>(() => handler.GetProcessStatus("1001-1", "no-such-job"));

            Assert.Equal(DatevExceptionType.RequestedResourceNotFound, error.Type);
            Assert.Equal("404", error.GetDetail(DatevExceptionDetails.HTTP_CODE));
            Assert.Equal("Angefragte Resource auf dem Server wurde nicht gefunden.", messages.Messages.Last());
        }
    }
}
