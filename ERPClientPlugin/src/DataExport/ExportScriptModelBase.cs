/*
 * View model for the script settings of one export configuration. LoadData fills ScriptFunctions
 * with the one-parameter functions found in the application's JavaScript, copies the
 * configuration's server and post-operation function names, and then snapshots them. HasChanges
 * compares the current names against that snapshot, and CanSave checks whether a required server
 * function is still missing. The two reset commands clear a selection and are enabled only while
 * that selection is set. Each bindable property is stored through the DevExpress ViewModelBase
 * GetValue/SetValue pair, which raises change notifications.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelnoTec.ERP.Connection;
using Mvvm = DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using DevExpress.CodeParser.JavaScript;
using DevExpress.CodeParser;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
    /// <summary>
    /// Base class for script-based export type models. Provides basic properties and handling of a selected script function.
    /// </summary>
    internal class ExportScriptModelBase : Mvvm.ViewModelBase, IExportScriptModel
    {
        public ExportScriptModelBase()
        {
        }

        /// <summary>
        /// The name of the script function being executed on the server.
        /// </summary>
        public string ServerScriptFunction
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Subclasses override these two. With both left false, the server function is ignored by
        /// HasChanges and cannot block CanSave.
        /// </summary>
        public virtual bool ServerScriptFunctionSupported => false;
        public virtual bool ServerScriptFunctionRequired => false;

        /// <summary>
        /// The name of the script function being executed after an export operation took place.
        /// </summary>
        public string ExportPostOpFunction
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// List of script functions that take a single parameter.
        /// </summary>
        public ObservableCollection<string> ScriptFunctions
        {
            get
            {
                return GetValue<ObservableCollection<string>>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Returns false until LoadData has taken a snapshot. The server function counts only when
        /// supported. For example, a snapshot with post-op "a" and a current value of null reports
        /// a change.
        /// </summary>
        public virtual bool HasChanges
        {
            get
            {
                var initialData = m_initialData;
                if (initialData != null)
                {
                    if (ServerScriptFunctionSupported && !string.Equals(initialData.ServerScriptFunction, ServerScriptFunction))
                    {
                        return true;
                    }

                    if (!string.Equals(initialData.ExportPostOpFunction, ExportPostOpFunction))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Fails only when the server function is both supported and required and is null, empty or
        /// whitespace; for example "  " blocks saving.
        /// </summary>
        public virtual bool CanSave
        {
            get
            {
                return (!ServerScriptFunctionSupported ||
                        !ServerScriptFunctionRequired ||
                        !string.IsNullOrWhiteSpace(ServerScriptFunction));
            }
        }
        
        /// <summary>
        /// The snapshot must follow the load, so that HasChanges compares against the loaded values
        /// rather than earlier ones.
        /// </summary>
        public void LoadData(MgmtExportConfiguration cfg, MgmtApplication app)
        {
            LoadDataInternal(cfg, app);
            SetInitialData();
        }

        /// <summary>
        /// Clears the selected data processing function.
        /// </summary>
        [Command]
        public void ResetServerScriptFunction()
        {
            ServerScriptFunction = null;
        }
        /// <summary>
        /// Serves as the can-execute check of ResetServerScriptFunction by the DevExpress command
        /// naming convention.
        /// </summary>
        public bool CanResetServerScriptFunction()
        {
            return !string.IsNullOrEmpty(ServerScriptFunction);
        }

        /// <summary>
        /// Clears the selected post operation function.
        /// </summary>
        [Command]
        public void ResetExportPostOpFunction()
        {
            ExportPostOpFunction = null;
        }
        public bool CanResetExportPostOpFunction()
        {
            return !string.IsNullOrEmpty(ExportPostOpFunction);
        }

        /// <summary>
        /// Plain snapshot holder with no change notification, used only by HasChanges.
        /// </summary>
        protected class ScriptData
        {
            private string m_serverScriptFunction;
            private string m_exportPostOpFunction;

            public ScriptData()
            {
            }

            /// <summary>
            /// The name of the script function being executed on the server.
            /// </summary>
            public string ServerScriptFunction
            {
                get { return m_serverScriptFunction; }
                set { m_serverScriptFunction = value; }
            }

            /// <summary>
            /// The name of the script function being executed after an export operation took place.
            /// </summary>
            public string ExportPostOpFunction
            {
                get { return m_exportPostOpFunction; }
                set { m_exportPostOpFunction = value; }
            }
        }

        private ScriptData m_initialData;

        /// <summary>
        /// Reuses one instance across reloads; subclasses can override this to store more state.
        /// </summary>
        protected virtual void SetInitialData()
        {
            if (m_initialData == null)
            {
                m_initialData = new ScriptData();
            }

            m_initialData.ServerScriptFunction = ServerScriptFunction;
            m_initialData.ExportPostOpFunction = ExportPostOpFunction;
        }

        /// <summary>
        /// Reuses the existing collection instance, so bindings to it see Clear and Add
        /// notifications. cfg is dereferenced and must not be null; app may be null.
        /// </summary>
        protected virtual void LoadDataInternal(MgmtExportConfiguration cfg, MgmtApplication app)
        {
            ServerScriptFunction = null;
            ExportPostOpFunction = null;

            if (ScriptFunctions == null)
            {
                ScriptFunctions = new ObservableCollection<string>();
            }
            else
            {
                ScriptFunctions.Clear();
            }

            foreach (var v in GetScriptFunctions(app))
            {
                ScriptFunctions.Add(v);
            }

            ServerScriptFunction = cfg.DataProcessingFunction;
            ExportPostOpFunction = cfg.PostOperation;
        }

        /// <summary>
        /// Parses the script with the DevExpress JavaScript parser and walks only the top-level
        /// elements in source order. It keeps the names of methods with exactly one parameter, so
        /// "function a(x){} function b(x,y){}" yields ["a"]. A null app, a blank script or any
        /// parse exception yields an empty array.
        /// </summary>
        protected IEnumerable<string> GetScriptFunctions(MgmtApplication app)
        {
            var script = app?.Script;
            if (!string.IsNullOrWhiteSpace(script))
            {
                try
                {
                    var functionNameToParameterCount = new List<string>();

                    var parser = new JavaScriptParser();
                    var textReader = new SourceStringReader(script);
                    var group = parser.Parse(textReader);
                    for (LanguageElement item = group.FirstChild; item != null; item = item.NextSibling)
                    {
                        if (item is Method method)
                        {
                            if (method.ParameterCount == 1)
                            {
                                functionNameToParameterCount.Add(method.Name);
                            }
                        }
                    }

                    return functionNameToParameterCount;
                }
                catch
                {
                    // Silently ignore all parser errors.
                }
            }
            return Array.Empty<string>();
        }
    }
}
