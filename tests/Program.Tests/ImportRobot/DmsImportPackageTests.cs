using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MelnoTec.DMS.Connection.DMSXImport;
using Newtonsoft.Json;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.PAC;
using Xunit;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// The DMS import of a folder of files as the file job does it past its hidden-string settings:
    /// logged in to the DMS (here a local archive, "file:" address), the files grouped by the
    /// job's loader, each added to an import package, the package saved.
    /// </summary>
    [Collection("DmsSession")]
    public class DmsImportPackageTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "import-robot-" + Guid.NewGuid().ToString("N"));
        readonly IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;

        public DmsImportPackageTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "in"));
        }

        public void Dispose()
        {
            // The session manager is a process-wide singleton. Logging out here keeps the next
            // test from starting with this login, and the shared collection keeps these tests from
            // running at the same time.
            Singleton<DmsSessionManager, DmsSessionManager>.Instance.Logout();
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void FolderOfFilesBecomesImportPackage()
        {
            Jobs.LoginToNewArchive(dir);

            var files = new[] { "a.txt", "b.txt" }.Select(n => Path.Combine(dir, "in", n)).ToArray();
            foreach (var f in files)
                File.WriteAllText(f, "content of " + Path.GetFileName(f));
            // Every file starts with empty variables; the loader groups them, and the loop below
            // takes the file paths out of all groups.
            var groups = new KeyedVariableMapper().GroupVariables(files.ToDictionary(f => f, f => new EvaluationVars()));

            var settings = new ImportSettings();
            // The name of the target folder under the package's data directory.
            settings.SetDatabase("Eingang");
            var runner = new PacImporter(settings);
            // CreatePac must come before the first ImportFile.
            runner.CreatePac();
            var ids = new List<string>();
            foreach (var file in groups.SelectMany(g => g.Value.Keys))
            {
                using (var stream = File.OpenRead(file))
                {
                    // ImportFile reports failure through its result, and the error text becomes
                    // the assert message.
                    Assert.True(runner.ImportFile(false, Path.GetFileName(file), stream, new EvaluationVars(), new List<TextSanitizer>(), null, out string id, out string error), error);
                    ids.Add(id);
                }
            }
            string package = Path.Combine(dir, "import.pac");
            runner.SaveTo(package);

            using (PACFile pac = PACFile.Open(progress, package, "", PACFile.OpenType.ReadOnly))
            {
                // The package root holds the data directory and the import description file next
                // to each other.
                var root = pac.GetEntries(Resources.DMSRootFolderId, PacFSEntryType.Folder | PacFSEntryType.File).ToArray();
                var data = root.Single(e => e.Name == PacImportDescription.DataDirectory);
                var folder = pac.GetEntries(data.Id, PacFSEntryType.Folder).Single(e => e.Name == "Eingang");
                var imported = pac.GetEntries(folder.Id, PacFSEntryType.File).ToDictionary(e => e.Name, e => e.Id);
                Assert.Equal(new[] { "a.txt", "b.txt" }, imported.Keys.OrderBy(n => n));
                Assert.Equal("content of a.txt", Read(pac, imported["a.txt"]));

                var description = JsonConvert.DeserializeObject<PacImportDescription>(Read(pac, root.Single(e => e.Name == PacImportDescription.FileName).Id));
                // Without a setting for it, the description asks for DefaultServerIncrement.
                Assert.Equal(VersionMode.DefaultServerIncrement, description.VersionMode);
            }
        }

        [Fact]
        public void FileIntoANewTopLevelFolderOfTheDmsServer()
        {
            using (var servers = new ImportServers())
            {
                // The importer user gets read rights on the server's root folder before the login.
                servers.Dms.Store.Grant(DmsServer.Store.RootFolderId, servers.Dms.Store.FindUser("importer").Id, DmsServer.Credential.ReadFolder | DmsServer.Credential.Read);
                Assert.True(Singleton<DmsSessionManager, DmsSessionManager>.Instance.Login(servers.DmsSection, Constants.SYSTEM_VISIBLE_NAME, "test", false));
                var settings = new ImportSettings();
                // A slash in the name creates nested folders in the package, "Projekte" and inside
                // it "2024", as checked below.
                settings.SetDatabase("Projekte/2024");
                var runner = new PacImporter(settings);
                runner.CreatePac();
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("plan")))
                    Assert.True(runner.ImportFile(false, "plan.txt", stream, new EvaluationVars(), new List<TextSanitizer>(), null, out string id, out string error), error);
                string package = Path.Combine(dir, "import.pac");
                runner.SaveTo(package);

                using (PACFile pac = PACFile.Open(progress, package, "", PACFile.OpenType.ReadOnly))
                {
                    var data = pac.GetEntries(Resources.DMSRootFolderId, PacFSEntryType.Folder).Single(e => e.Name == PacImportDescription.DataDirectory);
                    var year = pac.GetEntries(pac.GetEntries(data.Id, PacFSEntryType.Folder).Single(e => e.Name == "Projekte").Id, PacFSEntryType.Folder).Single(e => e.Name == "2024");
                    Assert.Equal("plan", Read(pac, pac.GetEntries(year.Id, PacFSEntryType.File).Single(e => e.Name == "plan.txt").Id));
                }
            }
        }

        string Read(PACFile pac, string id)
        {
            var stream = new MemoryStream();
            // The hash is not checked here; only the content is compared.
            pac.ExtractToStream(progress, id, null, stream, out byte[] hash);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
