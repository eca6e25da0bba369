namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Handle that runs a release delegate with stored arguments once, either on Dispose or on an
    /// explicit Release call.
    /// </summary>
    public class EntryLock : System.IDisposable
    {
        private System.Delegate m_releaseFunc;
        private object[] m_args;
        private bool m_forceSync;

        public EntryLock(System.Delegate releaseFunc, params object[] args)
        {
            m_releaseFunc = releaseFunc;
            m_args = args;
        }

        /// <summary>With forceSync, Release(false) runs the delegate on the caller's thread as well.</summary>
        public EntryLock(bool forceSync, System.Delegate releaseFunc, params object[] args) : this(releaseFunc, args)
        {
            m_forceSync = forceSync;
        }

        /// <summary>
        /// Releases once; unless sync (or forceSync) is set the delegate runs on a thread pool thread,
        /// so the caller does not wait for the server.
        /// </summary>
        public void Release(bool sync)
        {
            if (sync || m_forceSync)
            {
                Release();
                return;
            }
            var releaseFunc = System.Threading.Interlocked.Exchange(ref m_releaseFunc, null);
            var args = m_args;
            m_args = null;
            if (releaseFunc != null)
                System.Threading.ThreadPool.QueueUserWorkItem(delegate { releaseFunc.DynamicInvoke(args); });
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release runs only on an explicit Dispose; with no finalizer, an undisposed lock
                // stays held.
                Release();
            }
        }

        /// <summary>
        /// Drops the release delegate without calling it, so later Dispose does nothing and the
        /// lock stays held.
        /// </summary>
        public void Clear()
        {
            m_releaseFunc = null;
            m_args = null;
        }

        public void Release()
        {
            if (m_releaseFunc != null)
            {
                var releaseFunc = m_releaseFunc;
                var args = m_args;

                // Fields are cleared before invoking so that a second Release or Dispose,
                // including one raised from inside the delegate, does not release twice; if the
                // delegate throws, the lock still counts as released.
                m_releaseFunc = null;
                m_args = null;
                // DynamicInvoke wraps any exception from the delegate in a
                // TargetInvocationException.
                releaseFunc.DynamicInvoke(args);
            }
        }
    }
}
