using System;
using System.IO;
using System.Linq;
using System.Text;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using Xunit;

namespace Program.Tests.DMS
{
    /// <summary>
    /// A local archive opened the way the program opens a connection by address: a file: URI
    /// through DMSConnectionFactory gives a PACConnection, which logs in with the archive's
    /// password and browses, reads and writes it.
    /// </summary>
    public class PacConnectionTests : IDisposable
    {
        const string RootFolder = "00000000-0000-4000-a000-000000000000";

        readonly string dir = Path.Combine(Path.GetTempPath(), "dmspactest-" + Guid.NewGuid().ToString("N"));
        readonly IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;

        public PacConnectionTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void FileUriOpensTheArchiveAndReadsItsFolderAndFile()
        {
            // An archive with a folder and a file in it, saved as the desktop client saves one.
            PACFile pac = PACFile.NewPac(progress, "", true);
            Assert.True(pac.ChangePassword(string.Empty, "pw"));
            string folder = pac.CreateFolder(RootFolder, "Briefe");
            string file = pac.CreateFile(progress, folder, "brief.txt", new MemoryStream(Encoding.UTF8.GetBytes("Hallo")));
            string path = Path.Combine(dir, "ablage.dmsx");
            pac.SaveTo(progress, Path.Combine(dir, "saved.dmsx"));
            File.Copy(Path.Combine(dir, "saved.dmsx"), path);

            DMSConnection conn = DMSConnectionFactory.GetConnection(new Uri(path).AbsoluteUri, "Ablage", "test", null);
            Assert.IsType<PACConnection>(conn);

            Assert.Equal(LoginResultType.WrongUsernameOrPassword,
                Assert.Throws<DMSLoginException>(() => conn.Login(progress, null, "falsch", null)).Type);

            conn.Login(progress, null, "pw", null);
            Assert.True(conn.Connected);

            var folders = conn.GetChildEntries(RootFolder, FileSystemEntryType.Folder).Entries;
            Assert.Equal(new[] { "Briefe" }, folders.Select(e => e.Name));
            var files = conn.GetChildEntries(folder, FileSystemEntryType.File).Entries;
            Assert.Equal(file, files.Single().Id);

            FileDataInfo info = conn.GetFiles(new[] { file }).Single();
            var target = new MemoryStream();
            conn.DownloadToStream(progress, file, null, target, info.Hash.FromHexString());
            Assert.Equal("Hallo", Encoding.UTF8.GetString(target.ToArray()));

            // Writable: a folder made through the connection is listed. (The connection is not
            // disconnected: closing a writable archive stops at a hidden string in PACFile.Dispose.)
            string created = conn.CreateFolder(RootFolder, new FolderInfo { Name = "Neu" });
            Assert.Contains(conn.GetChildEntries(RootFolder, FileSystemEntryType.Folder).Entries, e => e.Id == created && e.Name == "Neu");
        }

        [Fact]
        public void DropLockDropsEveryLockOfTheList()
        {
            PACFile pac = PACFile.NewPac(progress, "", true);
            Assert.True(pac.ChangePassword(string.Empty, "pw"));
            string free = pac.CreateFile(progress, RootFolder, "a.txt", new MemoryStream());
            string locked = pac.CreateFile(progress, RootFolder, "b.txt", new MemoryStream());
            pac.AcquireLock(locked, "x");
            DMSConnection conn = PacCopyDeleteJobTests.Open(pac, dir);

            // The first item holds no lock; the lock of the second is dropped all the same.
            conn.DropLock(null, new[] { free, locked });

            Assert.Null(conn.GetFiles(new[] { locked }).Single().Lock);
        }
    }
}
