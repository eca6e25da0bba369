/*
 * Exposes one property of an entity dialog to scripts as a "field" control, whose read-only,
 * colour, visibility and mandatory flags scripts can read and set. Each accessor checks the
 * dispatcher it gets from the base class. On another thread, reads block on Dispatcher.Invoke,
 * while writes are posted with BeginInvoke and return at once. With no dispatcher, or on the
 * dispatcher's own thread, the property model is used directly. Only dialog properties carry the
 * mandatory flag; for any other property the getter reports false and the setter logs a warning.
 */
using MelnoTec.Common;
using Microsoft.ClearScript;
using System;
using DevExpress.Mvvm.Native;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [NoDefaultScriptAccess]
    public class JSFieldControlWrapper : JSControlWrapperBase
    {
        /// <summary>
        /// The property model that every accessor reads and writes; it is set once, by the
        /// constructor.
        /// </summary>
        private EntityPropertyModelBase m_prop;

        internal JSFieldControlWrapper(IDialogModel model, EntityPropertyModelBase prop)
            : base(model)
        {
            m_prop = prop;
        }

        [ScriptMember("type")]
        public override string Type
        {
            [ScriptMember] get { return "field"; }
        }

        /// <summary>
        /// This is null when the base class supplies no dispatcher getter or the getter returns
        /// null. In that case every "?.CheckAccess() == false" test fails, so the accessors run on
        /// the calling thread.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher => this.GetDispatcher?.Invoke();

        [ScriptMember("isReadOnly")]
        public override bool IsReadOnly
        {
            [ScriptMember]
            get
            {
                // The read waits for the UI thread, so a script thread calling this resumes only
                // after the dispatcher has run the read.
                if (this.Dispatcher?.CheckAccess() == false)
                    return this.Dispatcher.Invoke(() => { return this.m_prop.IsReadOnly; });
                return this.m_prop.IsReadOnly;
            }
            // The setter writes IsReadOnlyClient while the getter reads IsReadOnly, so a script
            // can read back a value other than the one it set.
            [ScriptMember]
            set
            {
                var isReadOnly = value;
                if (this.Dispatcher?.CheckAccess() == false)
                {
                    // The change is posted rather than invoked, so the setter returns before the
                    // change is applied.
                    this.Dispatcher.BeginInvoke(new System.Action(() => { this.m_prop.IsReadOnlyClient = isReadOnly; }));
                    return;
                }
                this.m_prop.IsReadOnlyClient = isReadOnly;
            }
        }

        [ScriptMember("background")]
        public override string Background
        {
            [ScriptMember]
            get
            {
                if (this.Dispatcher?.CheckAccess() == false)
                    return this.Dispatcher.Invoke(() => { return this.m_prop.Background; });
                return this.m_prop.Background;
            }
            [ScriptMember]
            set
            {
                var background = value;
                if (this.Dispatcher?.CheckAccess() == false)
                {
                    this.Dispatcher.BeginInvoke(new System.Action(() => { this.m_prop.Background = background; }));
                    return;
                }
                this.m_prop.Background = background;
            }
        }

        [ScriptMember("foreground")]
        public override string Foreground
        {
            [ScriptMember]
            get
            {
                if (this.Dispatcher?.CheckAccess() == false)
                    return this.Dispatcher.Invoke(() => { return this.m_prop.Foreground; });
                return this.m_prop.Foreground;
            }
            [ScriptMember]
            set
            {
                var foreground = value;
                if (this.Dispatcher?.CheckAccess() == false)
                {
                    this.Dispatcher.BeginInvoke(new System.Action(() => { this.m_prop.Foreground = foreground; }));
                    return;
                }
                this.m_prop.Foreground = foreground;
            }
        }

        [ScriptMember("isVisible")]
        public override bool IsVisible
        {
            [ScriptMember]
            get
            {
                // Visibility reads and writes the same member, IsVisibleClient.
                if (this.Dispatcher?.CheckAccess() == false)
                    return this.Dispatcher.Invoke(() => { return this.m_prop.IsVisibleClient; });
                return this.m_prop.IsVisibleClient;
            }
            [ScriptMember]
            set
            {
                var isVisible = value;
                if (this.Dispatcher?.CheckAccess() == false)
                {
                    this.Dispatcher.BeginInvoke(new System.Action(() => { this.m_prop.IsVisibleClient = isVisible; }));
                    return;
                }
                this.m_prop.IsVisibleClient = isVisible;
            }
        }

        [ScriptMember("isMandatory")]
        public override bool IsMandatory
        {
            [ScriptMember]
            get
            {
                // Only an EntityDialogPropertyModelBase has a mandatory flag; any other property
                // model reports false.
                if (this.m_prop is EntityDialogPropertyModelBase prop)
                {
                    if (this.Dispatcher?.CheckAccess() == false)
                        return this.Dispatcher.Invoke(() => { return prop.IsMandatory; });
                    return prop.IsMandatory;
                }

                return false;
            }
            [ScriptMember]
            set
            {
                var isMandatory = value;
                // As in the getter, the value is read from IsMandatory but written to
                // IsMandatoryClient.
                if (this.m_prop is EntityDialogPropertyModelBase prop)
                {
                    if (this.Dispatcher?.CheckAccess() == false)
                    {
                        this.Dispatcher.BeginInvoke(new System.Action(() => { prop.IsMandatoryClient = isMandatory; }));
                        return;
                    }
                    prop.IsMandatoryClient = isMandatory;
                }
                else
                {
                    // For a property that is not a dialog property, nothing is changed. The
                    // warning goes to the addon's client debug channel, tagged with the dialog
                    // title or an empty string, and to the log.
                    var msg = $"Property [{this.m_prop.DisplayName}] is no dialog property";
                    this.m_prop.Parent?.Addon.Debug?.ClientDebugMessage(MelnoTec.ERP.Connection.DebugMessageLevel.Warn, "JsInteractiveModel", this.m_prop.Parent?.Model?.Title ?? String.Empty, msg);
                    Logging.WriteWarn(msg);
                }
            }
        }

        /// <summary>
        /// Equals, GetHashCode and ToString only forward to the base implementations.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
