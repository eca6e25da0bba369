/*
 * Adds a script-visible filter to a reference toolbar action. The filter is read from and written
 * to the parent's ReferenceModel for this select action. As with the base class's visible and
 * enabled flags, access is marshalled to the parent's dispatcher thread when the caller runs on
 * another thread.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using Microsoft.ClearScript;
using System;
using System.Windows;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {
    /// <summary>
    /// Die Klasse <see cref="JSReferenceActionWrapperWithFilter"/> kapselt ein 
    /// <see cref="JSReferenceActionWrapper"/> <see cref="SelectActionToolbarItemModel"/>
    /// für JS. 
    /// </summary>
    [NoDefaultScriptAccess]
    public class JSReferenceActionWrapperWithFilter : JSReferenceActionWrapper {

        /// <summary>
        /// The base class's parent field is private, so the subclass keeps its own reference to the
        /// same wrapper.
        /// </summary>
        private JSReferrenceFieldControlWrapper m_parent;
        private SelectActionToolbarItemModel m_selectAction;

        internal JSReferenceActionWrapperWithFilter(JSReferrenceFieldControlWrapper parent, SelectActionToolbarItemModel action)
            : base(parent, action) {
            m_parent = parent;
            m_selectAction = action;
        }

        /// <summary>
        /// Liefert oder setzt den aktuellen Wert des Filters.
        /// </summary>
        [ScriptMember("filter")]
        public string Filter {
            get {
                // A read from another thread blocks on Invoke until the value is fetched; a
                // missing parent or ReferenceModel yields null.
                if (Dispatcher?.CheckAccess() == false) {
                    return Dispatcher.Invoke(() => m_parent?.ReferenceModel?.GetActionFilter(m_selectAction));
                }
                return m_parent?.ReferenceModel?.GetActionFilter(m_selectAction);
            }
            set {
                var filter = value;
                // A write from another thread is queued with BeginInvoke, and the setter returns
                // without waiting for it.
                if (Dispatcher?.CheckAccess() == false) {
                    Dispatcher.BeginInvoke(() => {
                        m_parent?.ReferenceModel?.SetActionFilter(m_selectAction, filter);
                    });
                    return;
                }
                m_parent?.ReferenceModel?.SetActionFilter(m_selectAction, filter);
            }
        }
    }
}
