using System;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Progress;

namespace TorroNix.FileView.Models
{
    /// <summary>
    /// The progress of background jobs as the DMS window's status bar shows it (value 0..1 and two
    /// lines); a job here cannot be cancelled from the bar.
    /// </summary>
    internal class MainWindowProgressModel : ViewModelBase, IExtProgressStatus
    {
        private readonly IParentWindow m_window;

        public MainWindowProgressModel(IParentWindow window)
        {
            m_window = window;
        }

        public double Value { get => GetValue<double>(); private set => SetValue(value); }
        public string Line1 { get => GetValue<string>(); private set => SetValue(value); }
        public string Line2 { get => GetValue<string>(); private set => SetValue(value); }
        public bool IsRunning { get => GetValue<bool>(); private set => SetValue(value); }

        /// <summary>
        /// Always false, because the bar offers no cancelling.
        /// </summary>
        public bool Cancel => false;

        /// <summary>
        /// Every call sets all three values together.
        /// </summary>
        public void Status(double val, string line1, string line2, bool force)
        {
            Value = val;
            Line1 = line1;
            Line2 = line2;
        }

        public void SetJobRunning(bool b)
        {
            IsRunning = b;
            // A finished job empties the bar, so the next job starts at 0 without old lines.
            if (!b)
                Status(0, null, null, true);
        }

        /// <summary>
        /// Without a window, no invoke is required. Invoke runs the action on the caller's thread,
        /// and InvokeAsync runs it on the thread pool.
        /// </summary>
        public IntPtr Handle => m_window?.Handle ?? IntPtr.Zero;
        public bool InvokeRequired => m_window?.InvokeRequired ?? false;
        public void Invoke(Action action) { if (m_window != null) m_window.Invoke(action); else action(); }
        public T Invoke<T>(Func<T> action) => m_window != null ? m_window.Invoke(action) : action();
        public Task InvokeAsync(Action action) => m_window != null ? m_window.InvokeAsync(action) : Task.Run(action);
        public Task<T> InvokeAsync<T>(Func<T> action) => m_window != null ? m_window.InvokeAsync(action) : Task.Run(action);
    }
}
