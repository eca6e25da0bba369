using System;

namespace MelnoTec.Common
{
    /// <summary>
    /// Writes progress to the console, one line per changed text: "[ 42%] line1 - line2", or
    /// "[??%]" for a negative (unknown) value.
    /// </summary>
    public class ConsoleProgressStatus : Singleton<ConsoleProgressStatus>, IProgressStatusRange
    {
        private readonly DummyProgressStatus m_window = new DummyProgressStatus();
        private string m_lastWrite;

        public void Status(double val, string line1, string line2, bool force)
        {
            string percent = val >= 0 ? string.Format("{0,3:0}%", val) : "??%";
            string write = string.IsNullOrEmpty(line2) ? string.Format("[{0}] {1}", percent, line1) : string.Format("[{0}] {1} - {2}", percent, line1, line2);
            if (force || write != m_lastWrite)
            {
                Console.WriteLine(write);
                m_lastWrite = write;
            }
        }

        public bool Cancel
        {
            get { return false; }
        }

        public IProgressStatusRange GetProgressRange(double from, double to, string line1, string line2, ProgressStatusFilterDelegate filter)
        {
            return new ProgressStatusRange(this, from, to, line1, line2, filter);
        }

        public IntPtr Handle
        {
            get { return m_window.Handle; }
        }

        public bool InvokeRequired
        {
            get { return m_window.InvokeRequired; }
        }

        public void Invoke(Action action)
        {
            m_window.Invoke(action);
        }

        public T Invoke<T>(Func<T> action)
        {
            return m_window.Invoke(action);
        }

        public System.Threading.Tasks.Task InvokeAsync(Action action)
        {
            return m_window.InvokeAsync(action);
        }

        public System.Threading.Tasks.Task<T> InvokeAsync<T>(Func<T> action)
        {
            return m_window.InvokeAsync(action);
        }

        public void Dispose()
        {
        }
    }
}
