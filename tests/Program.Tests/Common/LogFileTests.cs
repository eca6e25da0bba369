using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.Base.CSV;
using Xunit;

namespace Program.Tests.Common
{
    public class LogFileTests
    {
        /// <summary>
        /// Another test's thread may have taken the listener list just before the listener was removed and still
        /// write its line (and so the folder) while the folder goes: that leftover is not this test's concern.
        /// </summary>
        private static void DeleteLogFolder(string dir)
        {
            try
            {
                Directory.Delete(dir, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void AppTraceListenerWritesCsvLogReadableWithHeader()
        {
            string dir = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            var listener = new AppTraceListener("Test App.Log") { LogPath = dir };
            string marker = Guid.NewGuid().ToString("N");
            Logging.Listeners.Add(listener);
            try
            {
                Logging.WriteInfo("first {0}; second", marker);
                Logging.WriteError("failed " + marker, new InvalidOperationException("cause " + marker));
            }
            finally
            {
                Logging.Listeners.Remove(listener);
            }

            string file = Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + "_Test_App_Log.log");
            var csv = new CsvData();
            using (var stream = File.OpenRead(file))
            {
                new CsvReader { Header = true }.Read(stream, ref csv);
            }
            DeleteLogFolder(dir);

            Assert.Equal(new[] { "Date", "Time", "Machine", "User", "ProcessId", "ThreadId", "Type", "Message" }, csv.Headers);
            int message = Array.IndexOf(csv.Headers, "Message"), type = Array.IndexOf(csv.Headers, "Type");
            string[][] rows = csv.Data.Where(r => r.Length == csv.Headers.Length && r[message].Contains(marker)).ToArray();
            Assert.Equal(3, rows.Length);
            Assert.Equal("Info", rows[0][type]);
            Assert.EndsWith(";first " + marker + "; second", rows[0][message]);
            Assert.Equal("Error", rows[1][type]);
            Assert.Contains("InvalidOperationException", rows[2][message]);
        }

        [Fact]
        public void FiltersRouteBySourceAndLevelAndLinesOfOneMessageShareTheirTag()
        {
            string dir = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            string marker = Guid.NewGuid().ToString("N");
            var main = new AppTraceListener("Main") { LogPath = dir, FileName = "main.log" };
            var mainFilter = new CKTraceFilter { AndAboveEventMask = SourceLevels.Information };
            mainFilter.DeniedSources.Add("datev");
            main.Filter = mainFilter;
            var datev = new AppTraceListener("Datev") { LogPath = dir, FileName = "datev.log", WriteHash = true };
            var datevFilter = new CKTraceFilter();
            datevFilter.AllowedSources.Add("datev");
            datev.Filter = datevFilter;
            Logging.Listeners.Add(main);
            Logging.Listeners.Add(datev);
            try
            {
                Logging.WriteInfo("one " + marker + "\r\ntwo " + marker);
                Logging.WriteDebug("debug " + marker);
                Logging.WriteWarnWithSource("datev", "upload " + marker);
            }
            finally
            {
                Logging.Listeners.Remove(main);
                Logging.Listeners.Remove(datev);
            }

            string[] mainLines = File.ReadAllLines(Path.Combine(dir, "main.log")).Where(l => l.Contains(marker)).ToArray();
            string[] datevLines = File.ReadAllLines(Path.Combine(dir, "datev.log"));
            DeleteLogFolder(dir);

            Assert.Equal(2, mainLines.Length);
            Func<string, string> tag = l => l.Split(new[] { ";\"R" }, StringSplitOptions.None)[1].Split(';')[0];
            Assert.Equal(tag(mainLines[0]), tag(mainLines[1]));
            Assert.EndsWith("two " + marker + "\"", mainLines[1]);
            Assert.EndsWith(";Message;Hash", datevLines[0]);
            Assert.Contains("upload " + marker + "\";", datevLines.Single(l => l.Contains(marker)));
        }

        [Fact]
        public void TraceDataWithANullItemIsWrittenAndAnErrorIsLabelledError()
        {
            string dir = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            string marker = Guid.NewGuid().ToString("N");
            var listener = new AppTraceListener("Data") { LogPath = dir, FileName = "data.log" };

            listener.TraceData(null, "import", TraceEventType.Error, 0, marker, null, "end");

            string line = File.ReadAllLines(Path.Combine(dir, "data.log")).Single(l => l.Contains(marker));
            DeleteLogFolder(dir);
            Assert.Contains(";\"Error\";\"R", line);
            Assert.EndsWith(";" + marker + "; ; end\"", line);
        }

        private sealed class SilentListener : TraceListener
        {
            public override void Write(string message) { }

            public override void WriteLine(string message) { }
        }

        /// <summary>
        /// Listeners come and go while other threads log (each Office host adds its own, the import
        /// robot's jobs detach them while they dispose): none is lost on the way.
        /// </summary>
        [Fact]
        public void ListenersAddedAndRemovedOnSeveralThreadsAtOnceAreRegisteredInBetween()
        {
            Task<int>[] work = Enumerable.Range(0, 4).Select(n => Task.Run(() =>
            {
                var listener = new SilentListener();
                int missing = 0;
                for (int i = 0; i < 200000; i++)
                {
                    Logging.Listeners.Add(listener);
                    if (!Logging.Listeners.ToArray().Contains(listener))
                        missing++;
                    Logging.Listeners.Remove(listener);
                }
                return missing;
            })).ToArray();

            Assert.True(Task.WaitAll(work, 60000));
            Assert.All(work, w => Assert.Equal(0, w.Result));
        }
    }
}
