using System;
using System.Threading;
using System.Windows.Forms;

namespace BriveNor
{
    /// <summary>
    /// Busy dialog of the add-in: runs a job on a worker thread and shows a small modal window with a
    /// running progress bar, owned by the Office window, until the job ends, so the Office window
    /// keeps painting. The job's result is handed back; an exception of the job is thrown again.
    /// </summary>
    internal class MelveVoProgress : Form
    {
        readonly Label m_label;

        public MelveVoProgress(string text)
        {
            Text = "MelveVo";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(320, 70);

            m_label = new Label { Text = text, Left = 12, Top = 12, Width = 296 };
            var bar = new ProgressBar { Style = ProgressBarStyle.Marquee, Left = 12, Top = 38, Width = 296, Height = 18 };
            Controls.Add(m_label);
            Controls.Add(bar);
        }

        /// <summary>
        /// When the dialog gets the focus, the desktop client's window is brought to the front: the
        /// job waits for a dialog of the client.
        /// </summary>
        public void InitBringToFront(SMEConnection ipc)
        {
            GotFocus += (s, a) => ipc.BringWindowToFront();
        }

        /// <summary>
        /// Runs job (a delegate without parameters) and returns what it returns.
        /// </summary>
        /// <param name="owner">The window the dialog belongs to, or null.</param>
        /// <param name="showDelay">Milliseconds to wait for the job before the dialog shows.</param>
        public object RunJob(IWin32Window owner, int showDelay, Delegate job)
        {
            object result = null;
            Exception error = null;
            var done = new ManualResetEvent(false);

            var worker = new Thread(() =>
            {
                try
                {
                    result = job.DynamicInvoke();
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    error = e.InnerException;
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            worker.IsBackground = true;
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();

            if (!done.WaitOne(Math.Max(0, showDelay)))
            {
                // The dialog closes itself once the job has ended.
                Shown += (s, a) => ThreadPool.RegisterWaitForSingleObject(done, (o, t) => BeginInvoke(Close), null, -1, true);
                ShowDialog(owner);
            }

            done.WaitOne();
            if (error != null)
                throw error;
            return result;
        }
    }
}
