using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.SME.GUI.Progress;
using Xunit;

namespace Program.Tests.WPF
{
    public class ProgressWrapperTests
    {
        private class StatusRecorder : IExtProgressStatus
        {
            public readonly List<string> Calls = new List<string>();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public bool Cancel => false;
            public IntPtr Handle => IntPtr.Zero;
            public bool InvokeRequired => false;
            public void Invoke(Action action) => action();
            public T Invoke<T>(Func<T> action) => action();
            public Task InvokeAsync(Action action) { action(); return Task.CompletedTask; }
            public Task<T> InvokeAsync<T>(Func<T> action) => Task.FromResult(action());

            public void Status(double val, string line1, string line2, bool force)
            {
                lock (Calls) Calls.Add("status " + val + " " + line1);
            }

            public void SetJobRunning(bool b)
            {
                lock (Calls) Calls.Add("running " + b);
                if (!b)
                    Done.Set();
            }
        }

        // The job gets a ProgressParentWindow, an IParentWindow, whose HostDialog(System.Windows.Window)
        // needs PresentationFramework, which Mono lacks: the job cannot be loaded here.
        [Fact(Skip = "needs PresentationFramework (IParentWindow.HostDialog(Window)), which Mono lacks")]
        public void BackgroundJobReportsItsProgressToTheGivenStatus()
        {
            var status = new StatusRecorder();
            IProgressParentWindow seen = null;

            ProgressWrapper.RunBackgroundJob(status, null, prog =>
            {
                seen = prog;
                prog.Progress.Status(50, "half", null, false);
            });

            Assert.True(status.Done.Wait(5000));
            Assert.Equal(new[] { "running True", "status 50 half", "running False" }, status.Calls);
            Assert.Same(status, seen.Progress);
        }
    }
}
