/*
 * Wraps a pivot window model for scripts; the constructor blocks on the window's load task, so the
 * wrapper exists only after the window has loaded.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{

    [NoDefaultScriptAccess]
    public class JSAnalyzeWindowWrapper
    {
        private PivotWindowModel m_window;

        internal JSAnalyzeWindowWrapper(JavaScriptSMEHelper parent, PivotWindowModel window)
        {
            this.Parent = parent;
            m_window = window;
            window.WaitLoadTask().Wait();
        }

        public JavaScriptSMEHelper Parent { get; private set; }
    }
}
