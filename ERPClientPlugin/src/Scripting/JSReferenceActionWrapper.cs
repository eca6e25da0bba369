using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using Microsoft.ClearScript;
using System;
using System.Windows;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {
    /// <summary>
    /// Die Klasse <see cref="JSReferenceActionWrapper"/> kapselt ein 
    /// <see cref="JSReferrenceFieldControlWrapper"/> <see cref="ActionToolbarItemModel"/>
    /// für JS. 
    /// </summary>
    [NoDefaultScriptAccess]
    public class JSReferenceActionWrapper {

        private JSReferrenceFieldControlWrapper m_parent;

        /// <summary>
        /// The parent supplies the dispatcher that gets and sets the action's UI properties.
        /// </summary>
        internal JSReferenceActionWrapper(JSReferrenceFieldControlWrapper parent, ActionToolbarItemModel action) {
            Action = action;
            m_parent = parent;
        }

        private ActionToolbarItemModel Action { get; }

        /// <summary>
        /// Liefert die <see cref="Dispatcher"/> des <see cref="m_parent"/>.
        /// Falls das <see cref="m_parent"/> eine Dispatcher hat, ist er der ParentDispatcher für den <see cref="UIElement"/>
        /// das durch dieses <see cref="JSReferenceActionWrapper"/> freigegeben wird.
        /// </summary>
        protected Dispatcher Dispatcher {
            get {
                // This may be null; the property accessors then act on the calling thread
                // directly.
                return m_parent.Dispatcher;
            }
        }

        /// <summary>
        /// Gibt an ob das Control sichtbar ist.
        /// Es wird per Dispatcher auf dem richtigen Thread se abgrufen bzw. gesetzt.
        /// </summary>
        [ScriptMember("isVisible")]
        public bool IsVisible {
            get {
                // Reads from another thread block on Invoke so the caller gets the real current
                // value.
                if (Dispatcher?.CheckAccess() == false) {
                    return Dispatcher.Invoke(() => Action.IsVisible);
                }
                return Action.IsVisible;
            }
            set {
                // The value is copied to a local that the queued delegate captures.
                var visible = value;
                if (Dispatcher?.CheckAccess() == false) {
                    // Writes from another thread are queued with BeginInvoke and return at once,
                    // so an immediate read from script may still see the old value.
                    Dispatcher.BeginInvoke(() => {
                        Action.IsVisible = visible;
                    });
                    return;
                }
                Action.IsVisible = visible;
            }
        }

        /// <summary>
        /// Gibt an ob das Control aktiviert ist.
        /// Es wird per Dispatcher auf dem richtigen Thread se abgrufen bzw. gesetzt.
        /// </summary>
        [ScriptMember("isEnabled")]
        public bool IsEnabled {
            get {
                if (Dispatcher?.CheckAccess() == false) {
                    return Dispatcher.Invoke(() => Action.IsEnabled);
                }
                return Action.IsEnabled;
            }
            set {
                var enabled = value;
                if (Dispatcher?.CheckAccess() == false) {
                    Dispatcher.BeginInvoke(() => {
                        Action.IsEnabled = enabled;
                    });
                    return;
                }
                Action.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// Führt die Aktion durch.
        /// </summary>
        /// <param name="actionParam"></param>
        [ScriptMember("execute")]
        public void Execute(string actionParam = null) {
            // Execute does nothing when the command is missing or cannot run with a null
            // parameter, even if actionParam would be accepted.
            if (CanExecute) {
                // Without a dispatcher the command runs on the calling thread, like the property accessors.
                var dispatcher = Dispatcher;
                if (dispatcher == null) {
                    Action.Command.Execute(actionParam);
                } else {
                    dispatcher.Invoke(() => Action.Command.Execute(actionParam));
                }
            }
        }

        /// <summary>
        /// Ermittelt ob die Aktion emöglicht ist.
        /// </summary>
        [ScriptMember("canExecute")]
        public bool CanExecute {
            get {
                // CanExecute is checked with a null parameter, and it is false when there is no
                // action or no command.
                return Action?.Command?.CanExecute(null) ?? false;
            }
        }
    }
}
