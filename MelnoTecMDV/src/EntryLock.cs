/*
 * Holds a delegate and its arguments so that Dispose runs the delegate once, on a thread-pool
 * thread unless the lock was built with forceSync. Release clears the stored delegate before
 * invoking it, so later Release or Dispose calls do nothing. Clear disarms the lock without
 * running anything.
 */
using System;
using System.Threading;

namespace TorroNix
{
    /// <summary>
    /// Generic methods to execute a delegate when disposing an object
    /// </summary>
    public class EntryLock : IDisposable
    {
        private Delegate m_DelOnRelease;
        private object[] m_DelArgs;
        /// <summary>
        /// When true, every release runs on the caller's thread, even when Release is called with
        /// sync false.
        /// </summary>
        private bool m_ForceSync = false;

        public EntryLock(Delegate releaseFunc, params object[] args)
        {
            m_DelOnRelease = releaseFunc;
            m_DelArgs = args;
        }

        public EntryLock(bool forceSync, Delegate releaseFunc, params object[] args)
        {
            m_ForceSync = forceSync;
            m_DelOnRelease = releaseFunc;
            m_DelArgs = args;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose always requests an asynchronous release; only m_ForceSync makes it run
            // inline.
            if (disposing)
                this.Release(false);
        }

        public void Clear()
        {
            m_DelOnRelease = null;
            m_DelArgs = null;
        }

        public void Release(bool sync = false)
        {
            if (m_DelOnRelease != null)
            {
                var func = m_DelOnRelease;
                var args = m_DelArgs;
                m_DelOnRelease = null;
                m_DelArgs = null;
                if (sync || m_ForceSync)
                    func.DynamicInvoke(args);
                else
                    ThreadPool.QueueUserWorkItem(delegate { func.DynamicInvoke(args); });
            }
        }
    }
}
