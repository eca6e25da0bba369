using System;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using Xunit;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// The BAF job past its hidden-string settings: the BAF connection opened at the DMS server's
    /// address with the session id and token of the DMS login's plug-in settings, the job's import
    /// definition found among the server's imports, a PDF classified and handed to the import.
    /// </summary>
    [Collection("DmsSession")]
    public class BafImportTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "import-robot-" + Guid.NewGuid().ToString("N"));
        readonly ImportServers servers = new ImportServers();

        public BafImportTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            servers.Dispose();
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void PdfIsHandedToTheBafImport()
        {
            var app = new BafServer.Application { Id = Guid.NewGuid(), Name = "belege", DisplayName = "Belege", State = BafServer.ProcessState.Running };
            app.Imports.Add(new BafServer.ImportDefinition { Id = "eingang", DisplayName = "Eingangsrechnungen" });
            servers.Baf.Applications.Add(app);
            Assert.NotNull(Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetBafConnection(servers.DmsSection, Constants.SYSTEM_VISIBLE_NAME, "test"));
            string pdf = Path.Combine(dir, "rechnung.pdf");
            File.WriteAllText(pdf, "%PDF-1.4\n");
            var job = Jobs.Made<BafImportHandler>(("applicationName", "Belege"), ("importId", "eingang"));

            job.Classify(Jobs.Attachment(new FileArchiver(), pdf), out EntryBase entry, out IImportResult result);
            Assert.Null(result?.Text());
            var results = new ImportFilesStep().ProcessEntries(new[] { entry }).ToArray();

            Assert.Equal(MelnoTec.ERP.Util.Strings.ProcessFinish, results.Single().Text());
            var run = servers.Baf.PerformedImports.Single();
            Assert.Equal(new[] { app.Id.ToString(), "eingang" }, new[] { run.ApplicationId, run.ImportId });
            var file = run.Files["@pdfdatei@"];
            Assert.Equal("%PDF-1.4\n", System.Text.Encoding.ASCII.GetString(file.Content));
        }
    }
}
