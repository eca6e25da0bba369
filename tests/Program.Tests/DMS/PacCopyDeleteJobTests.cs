using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using Xunit;

namespace Program.Tests.DMS
{
    /// <summary>
    /// Copy and delete inside a local archive run as background jobs that halt on a conflict and
    /// wait for the answer, as the desktop client's copy and delete progress handlers give it
    /// (their dialogs are WPF: the answer here is the one they send for the user's choice).
    /// </summary>
    public class PacCopyDeleteJobTests : IDisposable
    {
        const string RootFolder = "00000000-0000-4000-a000-000000000000";

        readonly string dir = Path.Combine(Path.GetTempPath(), "dmspacjob-" + Guid.NewGuid().ToString("N"));
        readonly IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;

        public PacCopyDeleteJobTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        internal static DMSConnection Open(PACFile pac, string dir)
        {
            // Saved as the desktop client saves one; SaveTo keeps its file open, so a copy is opened.
            IProgressStatus progress = Singleton<DummyProgressStatus>.Instance;
            string path = Path.Combine(dir, "ablage.dmsx");
            pac.SaveTo(progress, Path.Combine(dir, "saved.dmsx"));
            File.Copy(Path.Combine(dir, "saved.dmsx"), path);
            DMSConnection conn = DMSConnectionFactory.GetConnection(new Uri(path).AbsoluteUri, "Ablage", "test", null);
            conn.Login(progress, null, "pw", null);
            return conn;
        }

        private static string NewFile(PACFile pac, string folder, string name, string text = "")
        {
            return pac.CreateFile(Singleton<DummyProgressStatus>.Instance, folder, name, new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>Follows the job to its end; every halt is answered by <paramref name="answer"/>. Returns the halts.</summary>
        private static List<Dictionary<string, string>> Follow(DMSConnection conn, int jobId, Func<Dictionary<string, string>, Dictionary<string, string>> answer)
        {
            var halts = new List<Dictionary<string, string>>();
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                foreach (var n in conn.GetJobNotifications(jobId) ?? new Notification[0])
                {
                    if (n.Type == NotificationType.JobHalt)
                    {
                        halts.Add(n.Values);
                        conn.ResumeBackgroundJob(jobId, answer(n.Values));
                    }
                    else if (n.Type == NotificationType.JobError)
                        throw n.Error;
                    else if (n.Type == NotificationType.JobFinished)
                        return halts;
                }
                Thread.Sleep(20);
            }
            throw new TimeoutException();
        }

        [Fact]
        public void DeleteSkipsLockedFilesWithOneAnswerForAll()
        {
            PACFile pac = PACFile.NewPac(progress, "", true);
            Assert.True(pac.ChangePassword(string.Empty, "pw"));
            string folder = pac.CreateFolder(RootFolder, "Briefe");
            string a = NewFile(pac, folder, "a.txt");
            string b = NewFile(pac, folder, "b.txt");
            string c = NewFile(pac, folder, "c.txt");
            pac.AcquireLock(a, "x");
            pac.AcquireLock(c, "y");
            DMSConnection conn = Open(pac, dir);

            // The delete handler's answer for "skip" with "apply to all operations" ticked.
            var halts = Follow(conn, conn.DeleteEntries(new[] { folder }),
                h => new Dictionary<string, string> { ["action"] = "skip", ["make_default"] = "true" });

            var halt = Assert.Single(halts);
            Assert.Equal("not_delete", halt["type"]);
            Assert.Contains(halt["entry"], new[] { a, c });
            var left = conn.GetChildEntries(folder, FileSystemEntryType.File).Entries.Select(e => e.Id).OrderBy(i => i);
            Assert.Equal(new[] { a, c }.OrderBy(i => i), left);
        }

        [Fact]
        public void CopyOntoAFileOfTheSameNameUpdatesItAsAnswered()
        {
            PACFile pac = PACFile.NewPac(progress, "", true);
            Assert.True(pac.ChangePassword(string.Empty, "pw"));
            string from = pac.CreateFolder(RootFolder, "Eingang");
            string to = pac.CreateFolder(RootFolder, "Ablage");
            string src = NewFile(pac, from, "brief.txt", "Neue Fassung");
            string old = NewFile(pac, to, "brief.txt", "alt");
            DMSConnection conn = Open(pac, dir);

            // The copy handler's answer for "overwrite" in its conflict dialog where the asker
            // offers an update.
            var halts = Follow(conn, conn.CopyEntries(progress, new[] { src }, to),
                h => new Dictionary<string, string> { ["action"] = "update" });

            var halt = Assert.Single(halts);
            Assert.Equal("entry_exists", halt["type"]);
            Assert.Equal(old, halt["existing_entry"]);
            Assert.True(halt.ContainsKey("can_update"));
            var file = Assert.Single(conn.GetChildEntries(to, FileSystemEntryType.File).Entries);
            Assert.Equal(old, file.Id);
            Assert.Equal(Encoding.UTF8.GetByteCount("Neue Fassung"), conn.GetFiles(new[] { old }).Single().Size);
        }

        [Fact]
        public void CopyOfAVersionCopiesThatVersion()
        {
            PACFile pac = PACFile.NewPac(progress, "", true);
            Assert.True(pac.ChangePassword(string.Empty, "pw"));
            string to = pac.CreateFolder(RootFolder, "Ablage");
            string src = NewFile(pac, RootFolder, "brief.txt", "Erste Fassung");
            pac.CreateVersion(src, "2.0", new PacFieldData[0]);
            pac.UpdateFile(progress, src, new MemoryStream(Encoding.UTF8.GetBytes("Neue Fassung")));
            DMSConnection conn = Open(pac, dir);

            // A version is copied by its id as the client's version items give it: item id, "_", version.
            Assert.Empty(Follow(conn, conn.CopyEntries(progress, new[] { src + "_2.0.0" }, to), h => null));

            var file = Assert.Single(conn.GetChildEntries(to, FileSystemEntryType.File).Entries);
            Assert.StartsWith("brief-2", file.Name);
            Assert.Equal(Encoding.UTF8.GetByteCount("Erste Fassung"), conn.GetFiles(new[] { file.Id }).Single().Size);
        }
    }
}
