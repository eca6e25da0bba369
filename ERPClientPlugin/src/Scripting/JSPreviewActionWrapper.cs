/*
 * Lets scripts get and set a preview callback's execute and canExecute members. Values pass
 * through unchanged in both directions, so the callback stores whatever object a script assigns.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [NoDefaultScriptAccess]
    public class JSPreviewActionWrapper
    {
        /// <summary>
        /// The callback that every accessor reads and writes; it is set once, by the constructor.
        /// </summary>
        PreviewCallback m_cb;

        internal JSPreviewActionWrapper(PreviewCallback cb)
        {
            m_cb = cb;
        }

        [ScriptMember("execute")]
        public object Execute
        {
            [ScriptMember]
            get
            {
                return m_cb.Execute;
            }
            [ScriptMember]
            set
            {
                m_cb.Execute = value;
            }
        }

        [ScriptMember("canExecute")]
        public object CanExecute
        {
            [ScriptMember]
            get
            {
                return m_cb.CanExecute;
            }
            [ScriptMember]
            set
            {
                m_cb.CanExecute = value;
            }
        }
    }
}
