/*
 * Exposes a toolbar button's enabled state, visibility and caption to scripts by reading and
 * writing a ButtonModel. Each setter hands its work to a private Set method. That method runs
 * directly when no dispatcher is held or the caller already owns the dispatcher's thread;
 * otherwise it is queued with BeginInvoke, and the setter returns before the model changes.
 * Getters read the model directly on the calling thread. Each property is also published under a
 * capitalized script name, which logs a deprecation warning through the script context and then
 * forwards to the lower-case property.
 */
using System;
using System.Windows.Threading;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    [NoDefaultScriptAccess]
    public class JSToolbarButtonWrapper
    {
        /// <summary>
        /// Used only to report use of the deprecated capitalized script names.
        /// </summary>
        ScriptContext m_ctx;
        ButtonModel m_model;

        internal JSToolbarButtonWrapper(ScriptContext ctx, ButtonModel model, Dispatcher dispatcher) 
        {
            m_ctx = ctx;
            m_model = model;
            // May be null, in which case every setter updates the model on the calling thread.
            Dispatcher = dispatcher;
        }

        /// <summary>
        /// Kept for scripts using the capitalized name; both accessors warn on every access and
        /// then delegate, so the behaviour is the same as isEnabled.
        /// </summary>
        [Obsolete]
        [ScriptMember("IsEnabled")]
        public bool IsEnabledDep 
        { 
            [ScriptMember]
            get
            {
                m_ctx.WarnDeprecatedNewName("IsEnabled", "isEnabled");
                return IsEnabled;
            }
            [ScriptMember]
            set
            {
                m_ctx.WarnDeprecatedNewName("IsEnabled", "isEnabled");
                IsEnabled = value;
            }
        }

        [ScriptMember("isEnabled")]
        public bool IsEnabled
        { 
            [ScriptMember]
            get
            {
                return m_model.IsEnabled;
            }
            [ScriptMember]
            set
            {
                // The null-conditional makes this comparison false when Dispatcher is null, so a
                // missing dispatcher falls through to the direct call below.
                if (Dispatcher?.CheckAccess() == false)
                {
                    // Queued asynchronously, so a script that sets isEnabled from another thread
                    // and reads it straight back can still see the old value.
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        SetIsEnabled(value);
                    }));
                }
                else
                {
                    SetIsEnabled(value);
                }
            }
        }

        private Dispatcher Dispatcher { get; set; }

        void SetIsEnabled(bool value)
        {
            // Assigns only on an actual change, so setting the current value leaves the model
            // untouched.
            if (m_model.IsEnabled != value)
            {
                m_model.IsEnabled = value;
            }
        }

        [Obsolete]
        [ScriptMember("IsVisible")]
        public bool IsVisibleDep
        {
            [ScriptMember]
            get
            {
                m_ctx.WarnDeprecatedNewName("IsVisible", "isVisible");
                return IsVisible;
            }
            [ScriptMember]
            set
            {
                m_ctx.WarnDeprecatedNewName("IsVisible", "isVisible");
                IsVisible = value;
            }
        }

        [ScriptMember("isVisible")]
        public bool IsVisible
        {
            [ScriptMember]
            get
            {
                return m_model.IsVisible;
            }
            [ScriptMember]
            set
            {
                var visible = value;
                if (Dispatcher?.CheckAccess() == false)
                {
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        SetIsVisible(visible);
                    }));
                }
                else
                {
                    SetIsVisible(visible);
                }
            }
        }

        private void SetIsVisible(bool value)
        {
            if (m_model.IsVisible != value)
            {
                m_model.IsVisible = value;
            }
        }


        [Obsolete]
        [ScriptMember("Text")]
        public string TextDep
        {
            [ScriptMember]
            get
            {
                m_ctx.WarnDeprecatedNewName("Text", "text");
                return Text;
            }
            [ScriptMember]
            set
            {
                m_ctx.WarnDeprecatedNewName("Text", "text");
                Text = value;
            }
        }

        /// <summary>
        /// The script-facing text is stored in the model's Name property.
        /// </summary>
        [ScriptMember("text")]
        public string Text
        {
            [ScriptMember]
            get
            {
                return m_model.Name;
            }
            [ScriptMember]
            set
            {
                var text = value;
                if (Dispatcher?.CheckAccess() == false)
                {
                    Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        SetText(text);
                    }));
                }
                else
                {
                    SetText(text);
                }
            }
        }

        private void SetText(string value)
        {
            if(m_model.Name != value)
            {
                m_model.Name = value;
            }
        }
    }
}
