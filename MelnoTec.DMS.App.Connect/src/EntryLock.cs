using System;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// A lock the application holds; disposing it releases the lock, once.
    /// </summary>
    public class EntryLock : IDisposable
    {
        private Action m_release;

        public EntryLock(Action release)
        {
            m_release = release;
        }

        public void Dispose()
        {
            var release = m_release;
            m_release = null;
            release?.Invoke();
        }
    }
}
