/*
 * Declares the contracts for reporting progress on a long job: a receiver takes a double progress
 * value, two message lines, visibility and running state, and exposes a window handle and a cancel
 * flag. The status interfaces add a range type whose GetProgressRange returns another disposable
 * range for a from–to span.
 */
using System;
using System.Linq;

namespace MelnoTec.Common
{
    public enum ErrorReporting
    {
        Always,
        Once,
        Never,
        /// <summary>
        /// LOG has the same value as Always, so comparisons and switch cases cannot tell them
        /// apart, and ToString may print either name.
        /// </summary>
        LOG = Always // name 021 uses: write errors of the log file are reported each time
    }

    public interface IProgressReceiver
    {
        void SetProgress(double progress);
        void SetMessage(string line1, string line2);
        void ShowProgress();
        void HideProgress();
        void SetJobRunning(bool running);
        IntPtr WindowHandle { get; }
        bool Cancel { get; }
    }

    public interface IProgressStatus : IWindow
    {
        void Status(double val, string line1, string line2, bool force);
        bool Cancel { get; }
    }

    public interface IProgressStatusRange : IProgressStatus, IDisposable
    {
        IProgressStatusRange GetProgressRange(double from, double to, string line1, string line2, ProgressStatusFilterDelegate filter);
    }
}
