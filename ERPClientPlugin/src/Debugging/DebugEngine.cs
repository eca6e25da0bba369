using MelnoTec.ERP.Connection;
using Microsoft.ClearScript.V8;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging
{
    /// <summary>
    /// This is a wrapper holding an EntryLock together with the script engine being debugged
    /// </summary>
    class DebugEngine : EntryLock
    {
        private V8ScriptEngine m_engine;
        /// <summary>
        /// The release action goes to EntryLock, and the engine is held alongside it for the
        /// lifetime of the lock.
        /// </summary>
        public DebugEngine(V8ScriptEngine engine, Action releaseAction) : base(releaseAction)
        {
            m_engine = engine;
        }
        public V8ScriptEngine Engine => m_engine;
    }
}
