using System;
using System.Collections.Generic;
using MelnoTec.Common;
using Xunit;

namespace Program.Tests.Common
{
    public class ProgressTests
    {
        private sealed class RecordingStatus : DummyProgressStatus
        {
            public readonly List<Tuple<double, string, string>> Calls = new List<Tuple<double, string, string>>();

            public override void Status(double val, string line1, string line2, bool force)
            {
                Calls.Add(Tuple.Create(val, line1, line2));
            }
        }

        [Fact]
        public void NestedRangesMapValuesIntoTheParentRange()
        {
            var status = new RecordingStatus();
            using (IProgressStatusRange import = status.GetProgressRange(20, 60, "Import"))
            using (IProgressStatusRange file = import.GetProgressRange(0, 50, null))
            {
                import.Status(50, "step");
                file.Status(100, "file.pdf");
            }

            Assert.Equal(Tuple.Create(40.0, "Import", "step"), status.Calls[0]);
            Assert.Equal(Tuple.Create(40.0, "Import", "file.pdf"), status.Calls[1]);
        }

        [Fact]
        public void RangeKeepsUnknownProgressNegativeDropsOutOfRangeAndFilters()
        {
            var status = new RecordingStatus();
            IProgressStatusRange range = status.GetProgressRange(20, 60, null, "fixed", (ref double value, ref string line1, ref string line2, ref bool forced) => line1 != "skip");

            range.Status(-50, "busy");
            range.Status(101, "too far");
            range.Status(10, "skip");

            Assert.Single(status.Calls);
            Assert.Equal(Tuple.Create(-40.0, "busy", "fixed"), status.Calls[0]);
        }

        private sealed class RecordingReceiver : IProgressReceiver
        {
            public double Progress = -2;
            public string Line1, Line2;
            public void SetProgress(double progress) { Progress = progress; }
            public void SetMessage(string line1, string line2) { Line1 = line1; Line2 = line2; }
            public void ShowProgress() { }
            public void HideProgress() { }
            public void SetJobRunning(bool running) { }
            public IntPtr WindowHandle { get { return IntPtr.Zero; } }
            public bool Cancel { get { return false; } }
        }

        [Fact]
        public void StaticProgressAppliesPushedRangesUntilReleased()
        {
            var receiver = new RecordingReceiver();
            bool console = Progress.ConsoleProgress;
            Progress.ConsoleProgress = false;
            Progress.PushReceiver(receiver);
            try
            {
                using (Progress.PushProgressRange(50, 100, "Export"))
                {
                    Progress.Status(50, "part", null, true);
                    Assert.Equal(75, receiver.Progress);
                    Assert.Equal("Export", receiver.Line1);
                    Assert.Equal("part", receiver.Line2);
                }
                Progress.Status(10, "done", null, true);
                Assert.Equal(10, receiver.Progress);
            }
            finally
            {
                Progress.PopReceiver();
                Progress.ConsoleProgress = console;
            }
        }
    }
}
