/*
 * Holds a release delegate and its arguments so that disposing releases a lock. Release clears
 * both fields before invoking, so the delegate runs at most once, and Clear drops the delegate
 * without running it.
 */
using System;

namespace MelnoTec.BAF.Connection
{
    public class EntryLock : IDisposable
    {
        private Delegate m_releaseFunc;
        private object[] m_args;

        public EntryLock(Delegate releaseFunc, params object[] args)
        {
            m_releaseFunc = releaseFunc;
            m_args = args;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release the lock
                Release();
            }
        }

        public void Clear() {
            m_releaseFunc = null;
            m_args = null;
        }

        public void Release() {
            if(m_releaseFunc != null) {
                var releaseFunc = m_releaseFunc;
                var args = m_args;

                m_releaseFunc = null;
                m_args = null;

                // DynamicInvoke needs args to match the delegate's parameters in count and type.
                releaseFunc.DynamicInvoke(args);
            }
        }
    }
}
