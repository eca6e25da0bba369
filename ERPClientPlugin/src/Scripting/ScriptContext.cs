/*
 * Hosts a dialog's JavaScript in a ClearScript V8 engine and connects it to the entity edit model.
 * The constructor either takes the engine from an acquired debug engine or creates and initializes
 * a new one, then defines the dialog's action table. It then publishes host objects for logging,
 * entity, controls, previews, toolbar buttons and the opener entity. Script-side helpers call back
 * into static methods here for rounding, formatting, starting processes, reading configuration and
 * running server scripts. Deprecation warnings are deduplicated per context for the debug output
 * and across all contexts for the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Debugging;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.App.Connect;
using System.Globalization;
using Microsoft.ClearScript.V8;
using Newtonsoft.Json.Linq;
using System.Collections;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using Microsoft.ClearScript;
using System.Windows.Threading;
using System.Text;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using System.Text.RegularExpressions;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    /// <summary>
    /// Signature of the script's notifyMessage function, which forwards a pattern and its arguments
    /// to the model's Translate.
    /// </summary>
    internal delegate string StringFormatHandler(string pattern, params object[] args);

    internal class ScriptContext : IDisposable
    {
        /// <summary>
        /// Deprecation messages already sent to debug output by this context; also serves as the
        /// lock for that step.
        /// </summary>
        private readonly HashSet<string> m_deprecatedContextMessages = new HashSet<string>();
        public ConnectionAddon Addon { get; }

        /// <summary>
        /// Deprecation log lines shared by every context, so each distinct line is written to the
        /// log once per process.
        /// </summary>
        private static readonly HashSet<string> m_deprecatedMessages = new HashSet<string>();


        public ScriptLoggingHelper Logging { get; }
        public string ApplicationRootDir { get; }

        public ScriptContext(V8Runtime runtime, EntityEditModel model)
        {
            // With a debug engine, its own Engine is used as it is and InitializeEngine is not
            // called here; only a new engine gets the stack limit and the helper setup.
            m_debugEngine = model.Addon.Debug?.AcquireDebugEngine(model);
            if (m_debugEngine != null)
            {
                m_engine = m_debugEngine.Engine;
            }
            else
            {
                m_engine = runtime.CreateScriptEngine();
                m_engine.MaxRuntimeStackUsage = (UIntPtr)512000;
                InitializeEngine(m_engine, model);
            }
            InitActions(model);
            // Removes that exact onLoad call text if the dialog script contains it, then splits by
            // line so WarnDeprecated can quote the source line a stack trace points to.
            m_script = (model.DialogConfig.Script ?? string.Empty).Replace(@"	try{ onLoad(); } catch (e) { Logging.logError(""" + Resources.Messages.LOG_SCRIPTED_ERROR + @" "" + e);}", string.Empty)
                .Split('\n');
            m_title = model.Title;

            Addon = model.Addon;
            ApplicationRootDir = model.DialogConfig?.ApplicationRootDir;
            m_engine.AddHostObject("Logging", Logging = new ScriptLoggingHelper(this, model));
            m_engine.AddHostObject("DMS", new JavaScriptDMSHelper(this));
            m_engine.AddHostObject("SME", new JavaScriptSMEHelper(model));
            m_engine.AddHostObject("MessageBox", new JavaScriptMessageBoxHelper(model));
            m_engine.AddHostType("FileSystemObject", typeof(DMS.FileSystemObjectType));

            var entityWrapper = new JSEntityWrapper(this, model, true);
            m_engine.AddHostObject("_entity", entityWrapper);
            m_engine.Script.ActionParameter = model.ActionParameter;

            var controls = new PropertyBag();
            foreach (var ctrl in model.Controls)
            {
                // The dispatcher is looked up on each call, so it reflects the model's helper
                // service at the time of use, not at construction.
                ctrl.Value.GetDispatcher = () => model?.HelperService?.ThreadDispatcher;
                controls.SetPropertyNoCheck(ctrl.Key, ctrl.Value);
            }

            m_engine.AddHostObject("_controls", controls);

            m_previews = new PropertyBag();
            m_engine.AddHostObject("Previews", m_previews);

            // Each preview of a Reference or References field is published under its own preview
            // name in Previews.
            foreach (var field in model.Fields.Values.Where(a => a.DataType == ERPDataType.Reference || a.DataType == ERPDataType.References))
            {
                foreach (var preview in model.PreviewModels.Where(a => a.FieldName == field.FieldName).OfType<DocumentPreviewModel>())
                {
                    m_previews.SetPropertyNoCheck(preview.PreviewName, new JSPreviewWrapper(preview, preview.PreviewName));
                }
            }

            // Object and List fields get one nested bag per preview, keyed by the field name of
            // each available reference column; the bag is added only if such columns exist.
            foreach (var field in model.Fields.Values.Where(a => a.DataType == ERPDataType.Object || a.DataType == ERPDataType.List))
            {
                var objPreview = model.PreviewModels.FirstOrDefault(a => a.FieldName == field.FieldName);
                if (objPreview != null)
                {
                    var columns = (objPreview.PropertyModel as EntityReferencePropertyModelBase)?.GridModel?.GridColumns?.Where(a=>a.IsAvailable && (a.DataType == ERPDataType.Reference || a.DataType == ERPDataType.References));
                    if (columns != null && columns.Any())
                    {
                        var columnBag = new PropertyBag();
                        foreach (var column in columns)
                        {
                            columnBag.SetPropertyNoCheck(column.FieldName, new JSPreviewWrapper(objPreview, column.FieldName));
                        }

                        if (columnBag.Any())
                        {
                            m_previews.SetPropertyNoCheck(objPreview.PreviewName, columnBag);
                        }
                    }
                }
            }

            // OpenerEntity is set only when the parent dialog edits exactly one entity, and is
            // built from the first field of the parent's field list.
            if (model.ParentModel != null && model.ParentModel.Entities.Length == 1)
            {
                var ent = model.ParentModel.FieldList.Values[0].ResolveEntity();
                dynamic script = m_engine.Script;
                script.OpenerEntity = new JSEntityExpandoWrapper(model.ParentModel, ent, model.ScriptContext);
            }

            var buttons = new PropertyBag();
            // Buttons without an internal name are not reachable from script.
            foreach (var btn in model.Buttons.OfType<ButtonModel>().Where(a => !string.IsNullOrEmpty(a.IntName)))
            {
                buttons.SetPropertyNoCheck(btn.IntName, new JSToolbarButtonWrapper(this, btn, model?.HelperService?.ThreadDispatcher));
            }
            m_engine.AddHostObject("_toolbar", buttons);

            dynamic scripting = m_engine.Script;
            // Entities is exposed as a deprecated alias that logs a warning and delegates to the
            // script function Some.
            scripting.Entities = new Func<object, bool>(Entities);
        }

        public object GetActionByName(string action)
        {
            // The given text is evaluated as script code, so a plain name returns that global; an
            // undefined result becomes null.
            var tmp = m_engine.Evaluate("_scripting_GetActionByName", true, action);

            if (tmp.GetType() == typeof(Undefined))
                return null;
            return tmp;
        }

        /// <summary>
        /// Calls a script function with up to six arguments spread out. With more than six, the
        /// array itself is passed as a single argument. A null action returns null, and a call that
        /// yields null returns true.
        /// </summary>
        public object ExecuteAction(dynamic action, params object[] args)
        {
            if (action != null)
            {
                object tmp;
                switch (args.Length)
                {
                    case 6:
                        tmp = action(args[0], args[1], args[2], args[3], args[4], args[5]);
                        break;
                    case 5:
                        tmp = action(args[0], args[1], args[2], args[3], args[4]);
                        break;
                    case 4:
                        tmp = action(args[0], args[1], args[2], args[3]);
                        break;
                    case 3:
                        tmp = action(args[0], args[1], args[2]);
                        break;
                    case 2:
                        tmp = action(args[0], args[1]);
                        break;
                    case 1:
                        tmp = action(args[0]);
                        break;
                    case 0:
                        tmp = action();
                        break;
                    default:
                        tmp = action(args);
                        break;

                }
                if (tmp != null)
                    return tmp;
                return true;
            }
            return null;
        }

        public void Interrupt()
        {
            // Interrupt stops script code that is currently running, for example an endless loop.
            m_engine?.Interrupt();
        }
        public object Invoke(string action, params object[] args)
        {
            return m_engine.Invoke(action, args);
        }

        public dynamic Script => m_engine.Script;
        public object Evaluate(string code)
        {
            return m_engine.Evaluate(code);
        }
        public void Execute(string documentName, string code)
        {
            m_engine.Execute(documentName, code);
        }
        /// <summary>
        /// Rounds midpoints away from zero: Round(2.345m, 2) gives 2.35 and Round(-2.5m, 0) gives
        /// -3, where banker's rounding would give 2.34 and -2.
        /// </summary>
        public static decimal Round(decimal value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// Uses the current culture, so the decimal separator depends on the user's settings.
        /// </summary>
        public static string Format(decimal value, string formatString)
        {
            return value.ToString(formatString, CultureInfo.CurrentCulture);
        }

        public void AttachDebugger()
        {
            if (m_debugEngine != null)
            {
                // The debugger statement sits in try/catch so script errors here do not reach the
                // host.
                _ = m_engine.Evaluate("debugger", true, "try { debugger; } catch(expt) {}");
            }
        }
        /// <summary>
        /// Order matters: host helpers first, then date_fns, then the shared helper functions, and
        /// finally the dialog script. The dialog script can therefore use all of them at its top
        /// level and in onLoad.
        /// </summary>
        public static void InitializeEngine(V8ScriptEngine engine, EntityEditModel model)
        {
            engine.Script.Round = new Func<decimal, int, decimal>(Round);
            engine.Script.Format = new Func<decimal, string, string>(Format);
            engine.Script._scripting_username = model.Addon.Connection.UserName;
            engine.Script._scripting_userdisplayname = model.Addon.Connection.UserDisplayName;
            engine.Script._scripting_usergroups = new JSListWrapper<string>(model.Addon.UserGroups);

            // Script calls pass an action name, an optional entity or collection and an optional
            // parameter; the model's RefPath is the fallback reference.
            engine.Script._scripting_callServerScripts = new MessageBoxHandler((actionName, obj, param) => CallServerScript(model.Addon.ERPConnection, model.RefPath, actionName, obj, param));
            engine.Script.StartProcess = new Func<string, string, int>(StartProcess);
            engine.Script._scripting_loadConfig = new Func<string, object>(a => GetConfig(a, model.DialogConfig));
            engine.Script.notifyMessage = new StringFormatHandler((s, p) => model.Translate(s, p));
            engine.Execute("date_fns.js", Properties.Resources.date_fns);
            var sb = new StringBuilder();
            sb.AppendLine("Date.prototype.toAppFormatString = function() { return this.toLocaleDateString('de-DE', { day: '2-digit', month: '2-digit', year: 'numeric' }); };");
            // Dates cross between script and host as milliseconds since 1970 (UTC): a script Date
            // from those (JSModelContext.ConvertToJSDate) and back (JSModelContext.kDateTimeFromUTCTicks).
            sb.AppendLine("function createNewDate(ticks) { return new Date(ticks); }");
            sb.AppendLine("function " + JSModelContext.kDateTimeFromUTCTicks + "(date) { return date.getTime(); }");
            sb.AppendLine();
            // updateFrom copies only properties that exist as own properties on both objects, so
            // it never adds new members to the target.
            sb.AppendLine("Object.updateFrom = function(source)");
            sb.AppendLine("\t{");
            sb.AppendLine("\t\tfor (p in source)");
            sb.AppendLine("\t\t\tif (source.hasOwnProperty(p) && this.hasOwnProperty(p)) {");
            sb.AppendLine("\t\t\t\tthis[p] = source[p]; } ");
            sb.AppendLine("\t}");
            sb.AppendLine();
            // Replaces Object.assign with a version that takes one source and copies its own
            // enumerable properties into the target.
            sb.AppendLine("Object.assign = function(target, source)");
            sb.AppendLine("{");
            sb.AppendLine("    for (p in source)");
            sb.AppendLine("        if (source.hasOwnProperty(p)) {");
            sb.AppendLine("            target[p] = source[p];");
            sb.AppendLine("    }");
            sb.AppendLine("    return target;");
            sb.AppendLine("}");
            engine.Execute("dialog.js", sb.ToString());

            if (!string.IsNullOrEmpty(model.DialogConfig.Script))
            {
                try
                {
                    sb = new StringBuilder();
                    sb.Append(model.DialogConfig.Script);
                    sb.AppendLine();
                    // onLoad runs only if the script defines it; its errors are logged through
                    // Logging, so a failing onLoad does not stop the dialog from loading.
                    sb.AppendLine("if (typeof onLoad === 'function') {\n\ttry{ onLoad(); } catch (e) { Logging.logError(\"" + Resources.Messages.LOG_SCRIPTED_ERROR + " \" + e);}\n}");
                    sb.AppendLine("try { debugger; } catch(expt) {}");

                    engine.Execute("dialog_" + model.DialogConfig.Id.ToString(), sb.ToString());
                }
                catch (Exception xnp)
                {
                    MelnoTec.Common.Logging.WriteException(xnp);
                    string msg = string.Concat(Resources.Messages.SCRIPT_AT_LOAD_FILE_CONTENT_ERRORMSG, model.Title, Resources.Messages.SCRIPT_AT_LOAD_FILE_CONTENT_SPLIT_ERRORMSG);
                    if (xnp is IScriptEngineException sce)
                    {
                        msg += sce.ErrorDetails;
                    }
                    else
                    {
                        msg += xnp.Message;
                    }
                    throw new Exception(msg, xnp);
                }
            }
        }

        /// <summary>
        /// Builds the script object _actions: key 0 holds OnCreate, key 1 OnLoad, and key 3 one
        /// object per field name whose key 0 holds that field's OnChangeAction.
        /// </summary>
        private void InitActions(EntityEditModel model)
        {
            var sb = new StringBuilder();
            sb.AppendLine("var _actions = new Object();");
            if (!string.IsNullOrEmpty(model.DialogLayout.OnCreate))
            {
                // JRaw returns its text unchanged, so the configured action is inserted verbatim
                // as a script expression.
                sb.AppendLine("_actions[0] = " + (new JRaw(model.DialogLayout.OnCreate))?.ToString());
            }

            if (!string.IsNullOrEmpty(model.DialogLayout.OnLoad))
            {
                sb.AppendLine("_actions[1] = " + (new JRaw(model.DialogLayout.OnLoad))?.ToString());
            }

            sb.AppendLine("_actions[3] = new Object();");
            foreach (var fld in model.FieldList)
            {
                // Every field gets an entry even without an on-change action; the field name is
                // used directly as a script property name.
                sb.AppendLine("_actions[3]." + fld.FieldName + " = new Object();");
                if (!string.IsNullOrEmpty(fld.OnChangeAction))
                {
                    sb.AppendLine("_actions[3]." + fld.FieldName + "[0] = " + (new JRaw(fld.OnChangeAction))?.ToString());
                }
            }
            m_engine.Execute("dialog-actions-" + model.DialogConfig.Id.ToString(), sb.ToString());
        }

        private static object GetConfig(string path, ERPDialogConfig dialog)
        {
            // Resolves a path inside the dialog's application configuration for
            // _scripting_loadConfig.
            return ERPConfigHelper.ResolveConfig(dialog.ApplicationConfiguration, path);
        }

        /// <summary>
        /// Blocks the calling thread until the started process exits and returns its exit code to
        /// the script.
        /// </summary>
        private static int StartProcess(string process, string args)
        {
            var startInfo = new ProcessStartInfo();
            startInfo.Arguments = args;
            startInfo.FileName = process;

            var proc = new Process() { StartInfo = startInfo };
            proc.Start();
            proc.WaitForExit();
            return proc.ExitCode;
        }

        /// <summary>
        /// Adds every entity of an entity wrapper, or the modified entity of a container. All items
        /// must share one reference: the first sets refIdEffektiv, and a later 5 after a 7 throws.
        /// Any other type throws.
        /// </summary>
        private static void AddEntity(List<ERPEntity> list, object e, ref int? refIdEffektiv)
        {
            int refid;
            var je = e as JSEntityWrapper;
            if (je != null)
            {
                refid = je.Reference;
                list.AddRange(je.Entities);
            }
            else
            {
                var ceo = e as JSEntityContainerWrapper;
                if (ceo != null)
                {
                    refid = ceo.Reference;
                    list.Add(ceo.Entity.GetModifiedEntity(false));
                }
                else
                {
                    throw new Exception(tr._("Kann '{0}' nicht in Entity konvertieren"));
                }
            }

            if (refIdEffektiv != null && refIdEffektiv.Value != refid)
            {
                throw new Exception(tr._("Referenz ist nicht identisch"));
            }
            refIdEffektiv = refid;
        }

        private static string CallServerScript(ERPConnection conn, int refId, string actionName, object obj, string param = null)
        {
            List<ERPEntity> entities = new List<ERPEntity>();

            int? refIdEffektiv = null;

            // A JSDynamicObject skips the enumeration branch and, unless it is a script object,
            // falls through to the single-item case.
            if (!(obj is JSDynamicObject) && obj is IEnumerable enumerable)
            {
                foreach (object e in enumerable)
                {
                    AddEntity(entities, e, ref refIdEffektiv);
                }
            }
            else if (obj is ScriptObject)
            {
                // Script arrays are copied into a host array; if conversion fails nothing is added
                // and the dialog reference is used.
                var jsarr = ConvertArray(obj);
                if (jsarr != null && jsarr.Any())
                {
                    foreach (var e in jsarr)
                    {
                        AddEntity(entities, e, ref refIdEffektiv);
                    }
                }
            }
            else if (obj != null)
            {
                AddEntity(entities, obj, ref refIdEffektiv);
            }

            // With no entities (for example a null obj) the call uses the dialog's own reference
            // from RefPath.
            if (refIdEffektiv == null)
            {
                refIdEffektiv = refId;
            }

            return CallServerScriptInternal(conn, refIdEffektiv.Value, actionName, entities.ToArray(), param);
        }

        private static object[] ConvertArray(object jsArr)
        {
            try
            {
                // Reads length and indexes dynamically; any failure during this, including a
                // missing length, returns null.
                dynamic arr = jsArr;
                object[] ret = new object[arr.length];
                for (int i = 0; arr.length > i; i++)
                {
                    ret[i] = arr[i];
                }
                return ret;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// CallerMemberName fills in the name of the calling property or method.
        /// </summary>
        public void WarnDeprecated([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            WarnDeprecated(propertyName, null);
        }

        public void WarnDeprecated(string propertyName, string addInfo = null)
        {
            string message = tr._("Using deprecated property {0} in script.", propertyName ?? "<null>");
            if (!string.IsNullOrEmpty(addInfo))
                message += " " + addInfo;
            lock (m_deprecatedContextMessages)
            {
                // The first stack trace line is searched for ":line:column"; for ":4:7" the
                // message gets "[Line: 4:7]" followed by m_script[3], the fourth line of the
                // dialog script.
                string st = m_engine.GetStackTrace();
                if (!string.IsNullOrEmpty(st))
                {
                    var match = Regex.Match(st.Split('\n').FirstOrDefault(), @":(\d+):(\d+)");
                    if (match != null)
                    {
                        if (int.TryParse(match.Groups[1].Value, out var parseInt) && parseInt <= m_script.Length)
                        {
                            message += "\n[Line: " + match.Groups[1].Value + ":" + match.Groups[2].Value + "] " + m_script[parseInt - 1];
                        }
                    }
                }

                // Only a message not sent before by this context reaches the debug output.
                if (m_deprecatedContextMessages.Add(message))
                {
                    Addon.Debug?.ClientDebugMessage(DebugMessageLevel.Warning, "JavaScript", m_title, message);
                }
            }

            lock (m_deprecatedMessages)
            {
                // The log line carries the dialog title, so the same warning from different
                // dialogs is logged separately.
                string logmessage = tr._("{0} uses deprecated: {1}", m_title, message);

                if (m_deprecatedMessages.Add(logmessage))
                    MelnoTec.Common.Logging.WriteWarn(logmessage);
            }
        }
        /// <summary>
        /// Adds a hint naming the replacement to the standard deprecation warning.
        /// </summary>
        public void WarnDeprecatedNewName(string propertyName, string newName)
        {
            WarnDeprecated(propertyName, tr._("Use '{0}' instead.", newName));
        }


        /// <summary>
        /// Delegate type for _scripting_callServerScripts; its optional parameters let the script
        /// omit the entity and parameter arguments.
        /// </summary>
        delegate object MessageBoxHandler(string s, object p = null, string c = null);
        private static string CallServerScriptInternal(ERPConnection connection, int refId, string actionName, ERPEntity[] entities, string para)
        {
            try
            {
                var callTask = connection.CallScript(refId, actionName, entities, para, null);
                // Waits synchronously for the server call; any failure is logged and returns an
                // empty string, as does a null result, so the script sees both as an empty result.
                callTask.Wait();
                return callTask.Result ?? string.Empty;
            }
            catch (Exception e)
            {
                MelnoTec.Common.Logging.WriteException(e);
                return string.Empty;
            }
        }
        #region IDisposable
        /// <summary>
        /// Either the debug engine's Engine or an engine created by this context.
        /// </summary>
        private readonly V8ScriptEngine m_engine;
        /// <summary>
        /// Null unless the addon's debugger supplied an engine for this model.
        /// </summary>
        private readonly DebugEngine m_debugEngine;
        private readonly PropertyBag m_previews;
        private bool disposedValue;
        private readonly string[] m_script;
        private readonly string m_title;

        /// <summary>
        /// Runs only once because of disposedValue. When a debug engine was acquired, m_engine is
        /// its Engine, so only the debug engine is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (m_debugEngine != null)
                    {
                        m_debugEngine.Dispose();
                    }
                    else
                    {
                        m_engine?.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        private bool Entities(object a)
        {
            WarnDeprecatedNewName(nameof(Entities), "Some()");
            // A result that is not a bool, such as undefined, counts as false.
            return (m_engine.Invoke("Some", new object[] { a }) as bool?) ?? false;
        }
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
