using System;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using System.Threading.Tasks;

namespace MelnoTec.SME.GUI.Progress
{
    /// <summary>The static helper class to build a progress window and start inline or asynchronous jobs.</summary>
    public class ProgressWrapper
    {
        /// <summary>Dispatcher for sequential execution.</summary>
        private static MelnoTec.Common.ThreadDispatcher s_dispatcher = new MelnoTec.Common.ThreadDispatcher(true, "AsyncDispatcher");
        /// <summary>Lock for sequential job execution.</summary>
        private static object m_resetEvent = new object();

        /// <summary>Determines if there are running jobs.</summary>
        public static bool HasRunningBackgroundJobs
        {
            get { return s_dispatcher.HasPendingJobs || s_dispatcher.IsRunningJob; }
        }

        /// <summary>Cancel all running jobs.</summary>
        public static void CancelRunningBackgroundJobs()
        {
            s_dispatcher.CancelQueuedJobs(false);
        }

        /// <summary>Start a new background job.</summary>
        /// <param name="progress">Progress status. Can be null.</param>
        /// <param name="pwin">Parent window. Can be null.</param>
        /// <param name="action">Executable code.</param>
        /// <param name="blockedUiThread">If the window handle was called for another thread off the main thread.</param>
        public static void RunBackgroundJob(IExtProgressStatus progress, IParentWindow pwin, Action<IProgressParentWindow> action, bool blockedUiThread = false)
        {
            // Closed forms send a ON_CLOSE message to the Dispatcher,
            // for this reason, the forms need one seperated Dispatcher.
            // Extended forms, like SmeExplorer instances, can use the default SynchronizationContext instance.

            s_dispatcher.BeginInvoke(() =>
            {
                // Jobs are serialized by this lock in addition to the dispatcher queue.
                lock (m_resetEvent)
                {
                    // start new background job with a progress bar
                    if (progress != null)
                    {
                        // The flag is cleared in finally so a failing job never leaves the status
                        // marked as running.
                        progress.SetJobRunning(true);
                        try
                        {
                            action(new ProgressParentWindow(progress, pwin));
                        }
                        finally
                        {
                            progress.SetJobRunning(false);
                        }
                    }

                    // Wrong thread
                    else if (blockedUiThread)
                    {
                        var status = new ParentWindowStatus(pwin);
                        var tcs = new TaskCompletionSource<object>();
                        // The dialog is shown asynchronously on the parent thread; its job only
                        // hands over its status and then blocks until the action here ends.
                        pwin.InvokeAsync(() => ProgressWindow.Show(pwin, tr._("Please wait ..."), (wppwin) =>
                        {
                            status.SetStatus(wppwin.Progress);
                            tcs.Task.Wait();
                        }, ProgressWindow.Options.Progress));
                        try
                        {
                            action(new ProgressParentWindow(status, pwin));
                        }
                        finally
                        {
                            // Releases the dialog job even when the action throws, so the dialog
                            // closes.
                            tcs.SetResult(null);
                        }

                    }

                    // start new background job with a wait form
                    else
                    {
                        // Blocks this dispatcher thread until the dialog, and the job inside it,
                        // finished on the parent thread, or on this thread without a parent.
                        Action show = () => ProgressWindow.Show(pwin, tr._("Please wait ..."), action, ProgressWindow.Options.Progress);
                        if (pwin != null)
                            pwin.Invoke(show);
                        else
                            show();
                    }
                }
            });
        }

        /// <summary>Start a new background job.</summary>
        /// <param name="pwin">Parent window.</param>
        /// <param name="action">Executable code.</param>
        /// <param name="options">Options.</param>
        public static void RunJob(IParentWindow pwin, string label, Action<IProgressParentWindow> action, ProgressWindow.Options options = ProgressWindow.Options.Progress)
        {
            ProgressWindow.Show(pwin, label, action, options);
        }

        /// <summary>Start a new job that returns a value, showing a progress window until it ends.</summary>
        /// <param name="pwin">Parent window.</param>
        /// <param name="action">Executable code; its result is returned.</param>
        /// <param name="options">Options.</param>
        public static T RunJob<T>(IParentWindow pwin, string label, Func<IProgressParentWindow, T> action, ProgressWindow.Options options = ProgressWindow.Options.Progress)
        {
            return ProgressWindow.Show(pwin, label, action, options);
        }

        /// <summary>Status wrapper for the parent window whose progress target is set later.</summary>
        private sealed class ParentWindowStatus : IProgressStatus, IWindow
        {
            private IParentWindow m_parent;
            private IProgressStatus m_status;

            public ParentWindowStatus(IParentWindow parent)
            {
                m_parent = parent;
            }

            public IProgressStatus GetStatus()
            {
                return m_status;
            }

            public void SetStatus(IProgressStatus status)
            {
                m_status = status;
            }

            /// <summary>
            /// Until the dialog supplies its status, cancel is false and status updates are
            /// dropped.
            /// </summary>
            public bool Cancel => GetStatus()?.Cancel ?? false;

            /// <summary>
            /// Requires the parent to also implement the Windows Forms window interface; otherwise
            /// the cast throws.
            /// </summary>
            public IntPtr Handle => m_parent.Handle;

            public bool InvokeRequired => m_parent.InvokeRequired;

            public void Invoke(Action action) => m_parent.Invoke(action);

            public T Invoke<T>(Func<T> action) => m_parent.Invoke(action);

            public Task InvokeAsync(Action action) => m_parent.InvokeAsync(action);

            public Task<T> InvokeAsync<T>(Func<T> action) => m_parent.InvokeAsync(action);

            public void Status(double val, string line1, string line2, bool force)
            {
                GetStatus()?.Status(val, line1, line2, force);
            }
        }

        #region ReceiverInterface
        /// <summary>Receiver wrapper for the parent window interface.</summary>
        public class ReceiverWrapper : IProgressStatus
        {
            private IProgressReceiver m_receiver;
            private IWindow m_window;

            /// <summary>Constructor.</summary>
            /// <param name="wnd">Parent window.</param>
            /// <param name="receiver">Progress receiver.</param>
            public ReceiverWrapper(IWindow wnd, IProgressReceiver receiver)
            {
                m_window = wnd;
                m_receiver = receiver;
            }

            /// <inheritdoc/>
            public bool Cancel => m_receiver?.Cancel ?? false;

            /// <inheritdoc/>
            public IntPtr Handle => m_window.Handle;

            /// <inheritdoc/>
            public bool InvokeRequired => m_window.InvokeRequired;

            /// <inheritdoc/>
            public void Invoke(Action action) => m_window.Invoke(action);

            /// <inheritdoc/>
            public T Invoke<T>(Func<T> action) => m_window.Invoke(action);

            /// <inheritdoc/>
            public Task InvokeAsync(Action action) => m_window.InvokeAsync(action);

            /// <inheritdoc/>
            public Task<T> InvokeAsync<T>(Func<T> action) => m_window.InvokeAsync(action);

            /// <inheritdoc/>
            public void Status(double val, string line1, string line2, bool force)
            {
                // A null receiver turns every update into a no-op.
                m_receiver?.SetMessage(line1, line2);
                m_receiver?.SetProgress(val);
            }
        }
        #endregion
    }
}
