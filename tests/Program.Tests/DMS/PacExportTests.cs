/*
 * Each test builds a small archive in memory with PACFile, saves it, opens a copy of the saved
 * file through DMSConnectionFactory and logs in with the password it set, then runs an export of
 * one folder over that connection. The test class is itself the IExportHandler handed to each
 * export: ShowError collects messages into errors for the assertions, and AddMessage drops
 * progress text. Each test instance gets its own temporary directory, which is created in the
 * constructor, receives the export output and is deleted recursively in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.PAC;
using Xunit;

namespace Program.Tests.DMS
{
    /// <summary>
    /// The archive export (RepositoryExport) of a local archive opened through DMSConnectionFactory.
    /// Its final save stops at the hidden string of PACFile.Dispose (005), so the written archive
    /// is read in memory, where the export left it.
    /// </summary>
    public class PacExportTests : IDisposable, IExportHandler
    {
        /// <summary>
        /// Parent id given to CreateFolder for top-level folders, and the folder whose children are
        /// searched in the written archive.
        /// </summary>
        const string RootFolder = "00000000-0000-4000-a000-000000000000";

        /// <summary>
        /// The Guid suffix gives every test instance its own directory, so runs never see each
        /// other's archives, reports or exported files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "dmsexporttest-" + Guid.NewGuid().ToString("N"));
        readonly IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;
        /// <summary>
        /// Filled only through ShowError; the link test expects exactly one entry, and only the
        /// text before its first colon is compared.
        /// </summary>
        readonly List<string> errors = new List<string>();

        public PacExportTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        public void AddMessage(string message) { }

        public void ShowError(string message) => errors.Add(message);

        [Fact]
        public void ExportKeepsFolderLinksAndFileLinks()
        {
            PACFile pac = PACFile.NewPac(progress, "", true);
            Assert.True(pac.ChangePassword(string.Empty, "pw"));
            string top = pac.CreateFolder(RootFolder, "Ablage");
            string letters = pac.CreateFolder(top, "Briefe");
            string file = pac.CreateFile(progress, letters, "brief.txt", new MemoryStream(Encoding.UTF8.GetBytes("Hallo")));
            string files = pac.CreateFolder(top, "Akten");
            pac.CreateLink(files, letters, "Briefe-Link");
            pac.CreateLink(files, file, "brief-link.txt");
            string path = Path.Combine(dir, "ablage.dmsx");
            // The connection is opened on ablage.dmsx, the copy, while saved.dmsx stays the file
            // SaveTo wrote.
            pac.SaveTo(progress, Path.Combine(dir, "saved.dmsx"));
            File.Copy(Path.Combine(dir, "saved.dmsx"), path);
            DMSConnection conn = DMSConnectionFactory.GetConnection(new Uri(path).AbsoluteUri, "Ablage", "test", null);
            conn.Login(progress, null, "pw", null);

            // The export reads the top folder over the connection; its output goes to the same
            // temporary directory.
            var export = new RepositoryExport(this, conn, top, dir, "pw2");
            export.Export(progress);

            // Exactly one error may be reported, and only its prefix up to the first colon is
            // checked, so the detail text after it may vary.
            Assert.Equal(new[] { "Fehler beim Speichern" }, errors.Select(e => e.Split(':')[0]));
            // Reads the private field m_pac by reflection; renaming that field or changing its
            // type breaks this test.
            var written = (PACFile)typeof(RepositoryExport).GetField("m_pac", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(export);
            var folder = written.GetEntries(RootFolder, PacFSEntryType.Folder).Single(e => e.Name == "Akten");
            // Maps each entry name in Akten to the name of the entry its LinkTo points at, so both
            // links must keep resolvable targets in the written archive; ToDictionary throws if
            // two entries share a name.
            var links = written.GetEntries(folder.Id, PacFSEntryType.Any).ToDictionary(e => e.Name, e => written.GetEntry(e.LinkTo).Name);
            Assert.Equal(new Dictionary<string, string> { { "Briefe-Link", "Briefe" }, { "brief-link.txt", "brief.txt" } }, links);
        }

        /// <summary>
        /// A folder export whose only file cannot be written (its name is longer than the local
        /// file system takes) ends with no exported file and one error, which the report lists.
        /// </summary>
        [Fact]
        public void DirectoryExportReportListsTheErrorsWhenNoFileWasExported()
        {
            PACFile pac = PACFile.NewPac(progress, "", true);
            Assert.True(pac.ChangePassword(string.Empty, "pw"));
            string top = pac.CreateFolder(RootFolder, "Ablage");
            // 300 characters of 'b' plus ".txt" gives a 304-character name.
            string name = new string('b', 300) + ".txt";
            pac.CreateFile(progress, top, name, new MemoryStream(Encoding.UTF8.GetBytes("Hallo")));
            string path = Path.Combine(dir, "ablage.dmsx");
            pac.SaveTo(progress, Path.Combine(dir, "saved.dmsx"));
            File.Copy(Path.Combine(dir, "saved.dmsx"), path);
            DMSConnection conn = DMSConnectionFactory.GetConnection(new Uri(path).AbsoluteUri, "Ablage", "test", null);
            conn.Login(progress, null, "pw", null);

            // Export returns true although its only file was not written; the failure shows up
            // only in the report.
            Assert.True(new DirectoryExport(this, conn, top, dir, DirectoryExportMode.OnlyCurrentVersion, false).Export(progress));

            // The report is found by its suffix in any subfolder; Single fails if there is none or
            // more than one.
            string report = File.ReadAllText(Directory.GetFiles(dir, "*_ExportReport.txt", SearchOption.AllDirectories).Single());
            Assert.DoesNotContain("Exportierte Dateien:", report);
            Assert.Contains("Export nicht erfolgreich:", report);
            // The name is searched only after the failure heading, so it must be listed in that
            // section rather than anywhere in the report.
            Assert.Contains(name, report.Substring(report.IndexOf("Export nicht erfolgreich:")));
        }
    }
}
