/*
 * Lets scripts read and set whether a view window shows its filter and which filter criteria it
 * applies. Construction blocks until the window's load task finishes, so the model is populated
 * before any property is used. Reads run synchronously through the parent model's dispatcher when
 * called off its thread. Writes are queued with BeginInvoke and return before the window changes.
 */
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [NoDefaultScriptAccess]
    public class JSViewWindowWrapper
    {
        private ViewWindowModel m_window;

        internal JSViewWindowWrapper(JavaScriptSMEHelper parent, ViewWindowModel window)
        {
            Parent = parent;
            m_window = window;
            // Wait blocks the constructing thread; if the load task faults, the failure surfaces
            // here as an AggregateException.
            window.WaitLoadTask().Wait();
        }

        public JavaScriptSMEHelper Parent { get; private set; }

        [ScriptMember("showFilter")]
        public bool ShowFilter
        {
            [ScriptMember]
            get
            { 
                return Parent.Model.Dispatcher?.CheckAccess() == false ? 
                    Parent.Model.Dispatcher.Invoke(() => m_window.Model.AllowFilter) :
                    m_window.Model.AllowFilter;
            }
            [ScriptMember]
            set
            {
                var allowFilter = value;
                if (Parent.Model.Dispatcher?.CheckAccess() == false)
                {
                    Parent.Model.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        m_window.Model.AllowFilter = allowFilter;
                    }));
                }
                else
                {
                    m_window.Model.AllowFilter = allowFilter;
                }
                
            }
        }

        [ScriptMember("filter")]
        public string Filter
        {
            [ScriptMember]
            get
            {
                // Yields an empty string when either the model or its criteria is null, so scripts
                // do not receive null.
                return Parent.Model.Dispatcher?.CheckAccess() == false ?
                    Parent.Model.Dispatcher.Invoke(() => m_window.Model?.FilterCriteria?.ToString() ?? string.Empty) :
                    m_window.Model?.FilterCriteria?.ToString() ?? string.Empty;
            }
            [ScriptMember]
            set
            {
                // The text is parsed on the calling thread before anything is dispatched, so
                // invalid filter text throws back to the script and the window is left unchanged.
                var criteria = DevExpress.Data.Filtering.CriteriaOperator.Parse(value);
                // Set before the new criteria is assigned, including when that assignment is
                // queued below.
                m_window.Model.DoNotSaveViewChanges = true;
                if (Parent.Model.Dispatcher?.CheckAccess() == false)
                {
                    Parent.Model.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        m_window.Model.FilterCriteria = criteria;
                    }));
                }
                else
                {
                    m_window.Model.FilterCriteria = criteria;
                }                
            }
        }
    }
}
