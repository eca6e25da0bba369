/*
 * Deprecated and current script names share one implementation: each alias calls
 * WarnDeprecatedNewName and then reads or writes the abstract lower-case member that subclasses
 * implement. The only state is the model and the dispatcher factory, and the script context is
 * derived from the model on every access rather than stored.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using Microsoft.ClearScript;
using System;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{

    /// <summary>
    /// Base for script-facing dialog controls; each capitalised member is a deprecated alias that
    /// warns and forwards to its lower-case name.
    /// </summary>
    [NoDefaultScriptAccess]
    public abstract class JSControlWrapperBase : IJSControlWrapper
    {
        /// <summary>
        /// The model may be any IDialogModel, but deprecation warnings are issued only when it is
        /// an EntityEditModel.
        /// </summary>
        internal JSControlWrapperBase(IDialogModel model)
        {
            Model = model;
        }

        internal ScriptContext ScriptContext
        {
            get
            {
                // Null when the model is not an EntityEditModel, which silences the deprecation
                // warnings.
                return (Model as EntityEditModel)?.ScriptContext.ScriptContext;
            }
        }

        /// <summary>
        /// Set once in the constructor. Because ScriptContext is computed from it on each read,
        /// nothing here can go stale.
        /// </summary>
        private IDialogModel Model { get; }

        /// <summary>
        /// It has no ScriptMember attribute, so under NoDefaultScriptAccess scripts cannot see it.
        /// Host code assigns the factory that yields the dispatcher.
        /// </summary>
        public virtual Func<Dispatcher> GetDispatcher { get; set; }

        [ScriptMember("type")]
        public abstract string Type { get; }
        [Obsolete]
        [ScriptMember("Type")]
        public string TypeDep
        {
            [ScriptMember()]
            get
            {
                // The warning runs before the forward on every access, not just the first.
                ScriptContext?.WarnDeprecatedNewName("Type", "type");
                return Type;
            }
        }

        /// <summary>
        /// Empty by default, so calling reset on a control that does not override it has no effect.
        /// </summary>
        [ScriptMember("reset")]
        public virtual void Reset()
        {
        }

        /// <summary>
        /// Exposed under the capitalised script name "Reset" for older scripts; forwards to
        /// "reset".
        /// </summary>
        [Obsolete]
        [ScriptMember("Reset")]
        public void ResetDep()
        {
            ScriptContext?.WarnDeprecatedNewName("Reset", "reset");
            Reset();
        }

        /// <summary>
        /// Without ScriptMember this is callable only from host code, not from scripts.
        /// </summary>
        public virtual void Reload()
        {
        }

        [ScriptMember("isReadOnly")]
        public abstract bool IsReadOnly { get; set; }
        [Obsolete]
        [ScriptMember("IsReadOnly")]
        public bool IsReadOnlyDep
        {
            [ScriptMember()]
            get
            {
                ScriptContext?.WarnDeprecatedNewName("IsReadOnly", "isReadOnly");
                return IsReadOnly;
            }
            [ScriptMember()]
            set
            {
                // Setters warn as well, then assign through the abstract property, so any logic in
                // the subclass setter still runs.
                ScriptContext?.WarnDeprecatedNewName("IsReadOnly", "isReadOnly");
                IsReadOnly = value;
            }
        }

        [ScriptMember("isVisible")]
        public abstract bool IsVisible { get; set; }
        [Obsolete]
        [ScriptMember("IsVisible")]
        public bool IsVisibleDep
        {
            [ScriptMember()]
            get
            {
                ScriptContext?.WarnDeprecatedNewName("IsVisible", "isVisible");
                return IsVisible;
            }
            [ScriptMember()]
            set
            {
                ScriptContext?.WarnDeprecatedNewName("IsVisible", "isVisible");
                IsVisible = value;
            }
        }

        /// <summary>
        /// No capitalised alias is declared for this member, so scripts reach it only as
        /// isMandatory.
        /// </summary>
        [ScriptMember("isMandatory")]
        public abstract bool IsMandatory { get; set; }

        /// <summary>
        /// Colours pass as plain strings; parsing and validation are left to the subclass.
        /// </summary>
        [ScriptMember("background")]
        public abstract string Background { get; set; }

        [Obsolete]
        [ScriptMember("Background")]
        public string BackgroundDep
        {
            [ScriptMember()]
            get
            {
                ScriptContext?.WarnDeprecatedNewName("Background", "background");
                return Background;
            }
            [ScriptMember()]
            set
            {
                ScriptContext?.WarnDeprecatedNewName("Background", "background");
                Background = value;
            }
        }

        [ScriptMember("foreground")]
        public abstract string Foreground { get; set; }

        [Obsolete]
        [ScriptMember("Foreground")]
        public string ForegroundDep
        {
            [ScriptMember()]
            get
            {
                ScriptContext?.WarnDeprecatedNewName("Foreground", "foreground");
                return Foreground;
            }
            [ScriptMember()]
            set
            {
                ScriptContext?.WarnDeprecatedNewName("Foreground", "foreground");
                Foreground = value;
            }
        }
    }
}
