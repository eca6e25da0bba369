/*
 * Gives scripts logging calls tied to one EntityEditModel. Each level writes the message text to
 * Logging and, when the model's addon has a debug channel, also sends a formatted message there,
 * tagged "Scripting" and the model title. Because of NoDefaultScriptAccess, scripts see only
 * members that carry a ScriptMember name, so GetString and the constructor stay hidden. The
 * capitalised names Debug, Info, Warning and Error are deprecated aliases that report through the
 * context and then forward to the lowercase members.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using Microsoft.ClearScript;
using System;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{

    /// <summary>
    /// Shortcut for the Logging-Functions for Objects of Type <see cref="EntityEditModel"/>
    /// Better use Logging directly.
    /// </summary>
    [NoDefaultScriptAccess]
    public class ScriptLoggingHelper
    {
        EntityEditModel m_model;
        ScriptContext m_ctx;

        internal ScriptLoggingHelper(ScriptContext ctx, EntityEditModel model)
        {
            m_ctx = ctx;
            m_model = model;
        }

        /// <summary>
        /// Exposed to scripts as "Debug". It passes the member name and a translated hint to
        /// WarnDeprecated, then logs exactly as debug does; the other three aliases follow the same
        /// pattern.
        /// </summary>
        [Obsolete]
        [ScriptMember("Debug")]
        public void DebugDep(object o, params object[] args)
        {
            m_ctx.WarnDeprecated("Debug", tr._("log.debug"));
            Debug(o, args);
        }

        [Obsolete]
        [ScriptMember("Info")]
        public void InfoDep(object o, params object[] args)
        {
            m_ctx.WarnDeprecated("Info", tr._("log.info"));
            Info(o, args);
        }

        [Obsolete]
        [ScriptMember("Warning")]
        public void WarningDep(object o, params object[] args)
        {
            m_ctx.WarnDeprecated("Warning", tr._("log.warn"));
            Warning(o, args);
        }

        [Obsolete]
        [ScriptMember("Error")]
        public void ErrorDep(object o, params object[] args)
        {
            m_ctx.WarnDeprecated("Error", tr._("log.error"));
            Error(o, args);
        }

        /// <summary>
        /// Log a debug-message.
        /// </summary>
        [ScriptMember("debug")]
        public void Debug(object o, params object[] args)
        {
            // Logging gets the text of o unchanged, and args are applied only to the channel
            // message built by GetString. So debug("Row {0}", 3) writes "Row {0}" to the log and
            // "Row 3" to the channel.
            var text = o?.ToString() ?? string.Empty;

            Logging.WriteDebug(text);

            var debug = m_model.Addon.Debug;

            // The debug channel is optional; when Addon.Debug is null, only the Logging call above
            // takes effect.
            debug?.ClientDebugMessage(DebugMessageLevel.Debug, "Scripting", m_model.Title, GetString(o, args));
        }

        /// <summary>
        /// Log an info-message
        /// </summary>
        [ScriptMember("info")]
        public void Info(object o, params object[] args)
        {
            var text = o?.ToString() ?? string.Empty;

            Logging.WriteInfo(text);

            var debug = m_model.Addon.Debug;

            debug?.ClientDebugMessage(DebugMessageLevel.Info, "Scripting", m_model.Title, GetString(o, args));
        }

        /// <summary>
        /// Log a warning-message
        /// </summary>
        [ScriptMember("warning")]
        public void Warning(object o, params object[] args)
        {
            var text = o?.ToString() ?? string.Empty;

            Logging.WriteWarn(text);

            var debug = m_model.Addon.Debug;

            debug?.ClientDebugMessage(DebugMessageLevel.Warning, "Scripting", m_model.Title, GetString(o, args));
        }

        /// <summary>
        /// Log an error-message 
        /// </summary>
        [ScriptMember("error")]
        public void Error(object o, params object[] args)
        {
            var text = o?.ToString() ?? string.Empty;

            Logging.WriteError(text);

            var debug = m_model.Addon.Debug;

            debug?.ClientDebugMessage(DebugMessageLevel.Error, "Scripting", m_model.Title, GetString(o, args));
        }
        /// <summary>
        /// Logs a checkpoint.
        /// </summary>
        [ScriptMember("checkpoint")]
        public void Checkpoint(string message)
        {
            Helper.Checkpoint(message);
        }

        /// <summary>
        /// Applies args to o's text through string.Format, so "{0} of {1}" with 3 and 10 gives "3
        /// of 10". Empty text or no args returns the text untouched, and its braces are not parsed.
        /// A placeholder index beyond args makes string.Format throw FormatException.
        /// </summary>
        string GetString(object o, params object[] args)
        {
            var text = o?.ToString() ?? string.Empty;
            if (args != null && args.Any() && !string.IsNullOrEmpty(text))
                return string.Format(text, args);
            return text;
        }


    }
}
