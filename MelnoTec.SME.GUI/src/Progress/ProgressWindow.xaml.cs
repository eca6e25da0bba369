/*
 * Runs a job on a thread-pool task while a modal progress window is open, then rethrows the job's
 * exception to the caller. RunJobBase builds the window and its ProgressStatusModel and starts the
 * job when the window loads. When the job ends, it waits until dispatcher frames opened after the
 * first render have closed, then closes the window and ends its dialog frame. A per-thread
 * counter, read by IsActiveInCurrentThread, tracks how many such windows are open on each thread.
 * The Options flags choose the cancel button, the progress bar and the title layout.
 */
#region Usings
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Data;
using DevExpress.Mvvm;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

#endregion

namespace MelnoTec.SME.GUI.Progress
{
    /// <summary>Progress window.</summary>
    public partial class ProgressWindow : Window
    {
        #region Implementation
        /// <summary>Constructor.</summary>
        public ProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both imports are used by ProgressWindow_SourceInitialized.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Maps a managed thread id to the number of progress windows that thread is showing; the
        /// dictionary is shared by all threads and locked on itself.
        /// </summary>
        private static Dictionary<int, int> s_progressWindowsCount = new Dictionary<int, int>();

        /// <inheritdoc/>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Gives focus back to the owner once this window has closed.
            if (Owner != null)
                Owner.Focus();
        }

        private static void RunJobBase(IParentWindow pwin, string label, Action<IProgressParentWindow> action, Options options)
        {
            var wnd = new ProgressWindow();
            var model = new ProgressStatusModel(wnd, options, label);
            wnd.DataContext = model;
            Exception exception = null;

            // Detect sub executions of a form. In this cases the first execution must close the windows.
            var propInfo = typeof(Dispatcher).GetField("_frameDepth", BindingFlags.Instance | BindingFlags.NonPublic);
            int? progressOrigin = null;
            // On the first render only, records the dispatcher's frame depth; if the private field
            // is not found or no render happens before the job ends, the wait after the job is
            // skipped.
            wnd.ContentRendered += (b, e) =>
            {
                if (propInfo != null && !progressOrigin.HasValue)
                    progressOrigin = propInfo?.GetValue(wnd.Dispatcher) as int?;
            };

            wnd.LocationChanged += (b, e) =>
            {
            };

            wnd.Loaded += async (b, e) =>
            {
                try
                {
                    // The job runs on the thread pool while the dialog keeps this thread's
                    // dispatcher running; because this handler is async void, errors are stored
                    // here rather than thrown on the dispatcher.
                    await Task.Run(() => action(new ProgressParentWindow(model, pwin)));
                }
                catch (TargetInvocationException ex)
                {
                    // Unwraps one layer, so the rethrow at the end wraps the job's real error only
                    // once.
                    exception = ex.InnerException;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                finally
                {
                    if (progressOrigin.HasValue)
                    {
                        var current = propInfo?.GetValue(wnd.Dispatcher) as int?;
                        // Polls every 100 ms until the depth is back to the recorded one; a null
                        // depth ends the loop because the comparison is then false.
                        while (current > progressOrigin)
                        {
                            await Task.Delay(100);
                            current = propInfo?.GetValue(wnd.Dispatcher) as int?;
                        }
                    }

                    try
                    {
                        // Errors from setting DialogResult, hiding or closing are logged and not
                        // rethrown, so the frame below still ends and the job's error still
                        // reaches the caller.
                        wnd.DialogResult = true;
                        wnd.Hide();
                        wnd.Close();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }

                    // Reads the private frame of the window's modal loop; setting Continue to
                    // false makes that loop exit. If the field is not found, this step is skipped.
                    var frame = typeof(Window).GetField("_dispatcherFrame", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(wnd) as DispatcherFrame;
                    if (frame != null)
                        frame.Continue = false;
                }
            };

            // Counted before showing and decremented in the finally block, so the count covers
            // nested windows too; an entry stays in the dictionary at zero afterwards.
            lock (s_progressWindowsCount)
            {
                if (!s_progressWindowsCount.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                    s_progressWindowsCount[Thread.CurrentThread.ManagedThreadId] = 1;
                else
                    s_progressWindowsCount[Thread.CurrentThread.ManagedThreadId]++;
            }

            try
            {
                if (pwin == null)
                {
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // ShowDialog blocks this thread in a nested dispatcher loop until the window
                    // closes.
                    wnd.ShowDialog();
                }
                else
                {
                    // The host must be called on the parent's thread; on another thread this
                    // throws before anything is shown, and the counter is still decremented.
                    if (pwin.InvokeRequired)
                        throw new Exception("Wrong thread!");
                    pwin.HostDialog(wnd);
                }
            }
            finally
            {
                lock (s_progressWindowsCount) { s_progressWindowsCount[Thread.CurrentThread.ManagedThreadId]--; }
            }

            // Every job error reaches the caller as a TargetInvocationException carrying the
            // error's message, with the error as its inner exception.
            if (exception != null)
                throw new TargetInvocationException(exception.Message, exception);
        }
        #endregion

        #region Properties
        /// <summary>Determines if the current thread is showing a progress window or not.</summary>
        public static bool IsActiveInCurrentThread
        {
            get
            {
                lock (s_progressWindowsCount)
                {
                    return s_progressWindowsCount.ContainsKey(Thread.CurrentThread.ManagedThreadId) && s_progressWindowsCount[Thread.CurrentThread.ManagedThreadId] > 0;
                }
            }
        }
        #endregion

        #region Job Methods
        /// <summary>Run with background jobs, show a wait dialog.</summary>
        /// <param name="pwin">Parent window.</param>
        /// <param name="options">Options.</param>
        internal static void Show(IParentWindow pwin, string label, Action<IProgressParentWindow> action, Options options)
        {
            RunJobBase(pwin, label, action, options);
        }

        internal static T Show<T>(IParentWindow pwin, string label, Func<IProgressParentWindow, T> action, Options options)
        {
            T ret = default;
            // The result is captured through the closure; if the job throws, RunJobBase throws and
            // no value is returned.
            RunJobBase(pwin, label, (wnd) => ret = action(wnd), options);
            return ret;
        }

        private void ProgressWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // Once the native handle exists and before the window is first shown, clears bit
            // 0x00080000 in the window long at index -16.
            SetWindowLong(hwnd, -16, GetWindowLong(hwnd, -16) & (~0x00080000));
        }
        #endregion

        #region Open flags
        /// <summary>Options</summary>
        [Flags]
        public enum Options
        {
            /// <summary>None.</summary>
            None = 0,

            /// <summary>Allows the user to cancel.</summary>
            Cancel = 0x01,

            /// <summary>Shows a progress bar.</summary>
            Progress = 0x02,

            /// <summary>Keep the title instead of progress.Line1.</summary>
            KeepTitle = 0x04,

            /// <summary>Wait until the window is visible.</summary>
            WaitVisible = 0x08,

            // Names the callers use for the flags above.
            CancelAllowed = Cancel,
            /// <summary>
            /// Aliases share their flag's bit, so HasFlag on Cancel is true for any of them;
            /// NoCancel and DisableCancel equal None and set no flag.
            /// </summary>
            Cancelable = Cancel,
            IsCancelAllowed = Cancel,
            UserCanCancel = Cancel,
            ShowCancelButton = Cancel,
            ShowProgress = Progress,
            NoCancel = None,
            DisableCancel = None,

            // Further requests the callers pass; the window itself reads Cancel, Progress and KeepTitle.
            BackgroundAllowed = 0x10,
            AllowRunInBackground = BackgroundAllowed,
            Modal = 0x20,
            ShowText = 0x40,
            ClosesSelf = 0x80,
            AutoClose = ClosesSelf,
            Indeterminate = 0x100,
            CanRetry = 0x200,
            PopUp = 0x400,
            RequestDelayed = 0x800,
            ProgressBarOnly = 0x1000,
            ShowImmediately = 0x2000,
            NoDialogResult = 0x4000,
            IgnoreErrors = 0x8000,
            DoublifyProgress = 0x10000,
            ShowUploadDetails = 0x20000,
            ShowUploadMetadata = 0x40000
        }
        #endregion
    }
}
