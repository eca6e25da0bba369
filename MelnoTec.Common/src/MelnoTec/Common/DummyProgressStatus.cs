using System;
using System.Threading.Tasks;

namespace MelnoTec.Common
{
    /// <summary>
    /// A progress receiver that shows nothing and is never cancelled; Invoke runs on the calling
    /// thread.
    /// </summary>
    public class DummyProgressStatus : Singleton<DummyProgressStatus>, IProgressStatusRange
    {
        /// <summary>
        /// Virtual, so a subclass can observe the reported values.
        /// </summary>
        public virtual void Status(double val, string line1, string line2, bool force)
        {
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
            // There is no window behind this receiver.
            get { return IntPtr.Zero; }
        }

        public bool InvokeRequired
        {
            get { return false; }
        }

        public void Invoke(Action action)
        {
            action();
        }

        public T Invoke<T>(Func<T> action)
        {
            return action();
        }

        public Task InvokeAsync(Action action)
        {
            // Runs synchronously before returning. An exception from action is thrown here instead
            // of being stored in the returned task.
            action();
            return Task.FromResult<object>(null);
        }

        public Task<T> InvokeAsync<T>(Func<T> action)
        {
            // Same as above: action runs here, and its exceptions are not captured in the task.
            return Task.FromResult(action());
        }

        public void Dispose()
        {
        }
    }
}
