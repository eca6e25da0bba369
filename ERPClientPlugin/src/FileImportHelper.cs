namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using MelnoTec.Common;
    using MelnoTec.Common.ResXImport;
    using MelnoTec.Common.WPF;
    using MelnoTec.Common.WPF.Models;
    using MelnoTec.DMS.ClientPlugin.ERP;
    using MelnoTec.DMS.ClientPlugin.ERP.Models;
    using MelnoTec.ERP.Connection;
    using MelnoTec.ERP.Util;
    using MelnoTec.ERP.Util.DataImport;
    using MelnoTec.ERP.Util.XmlImporter;
    using MelnoTec.SME.GUI;
    using DevExpress.Mvvm;
    using Microsoft.Win32;

    /// <summary>
    /// Helper classes to perform FileImport actions.
    /// </summary>
    internal static partial class FileImportHelper
    {
        /// <summary>
        /// Prefix of the settings keys under which the folder last used for an import action is kept.
        /// </summary>
        private const string CONF_PREFIX = "FileImport_";

        /// <summary>
        /// Generate the correct template for import of the specified import configuration.
        /// </summary>
        /// <param name="addon">The connection addon.</param>
        /// <param name="view">The view.</param>
        /// <param name="action">The action.</param>
        public static void DownloadTemplate(ConnectionAddon addon, ERPView view, ERPViewAction action)
        {
            var cfg = view.ImportConfig.FirstOrDefault(c => c.Type == action.ActionParameter);
            if (cfg != null && action != null)
            {
                var expType = ImportModelFactory.SUPPORTED_TYPES.FirstOrDefault(t => t.ImportType == cfg.Type);
                // A type that is not listed, or a listed type without template support, produces
                // no dialog and no message.
                if (expType?.CanCreateTemplate ?? false)
                {
                    using (var importer = DataImporterFactory.GetImporterForType(cfg.Type, cfg.Config))
                    {
                        // The factory-created importer is asked again, because the listed type and
                        // the concrete importer each report template support on their own.
                        if (importer.CanCreateTemplate)
                        {
                            DownloadTemplateInternal(
                                importer,
                                addon?.Connection?.URI?.ToString(),
                                view?.Id,
                                action?.ActionName,
                                cfg.Name,
                                cfg.ImportFields.Select(f => new DataImportField(f.InternalName, f.DisplayName)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generate the template for the specified data importer.
        /// This method will show a save file dialog to let the user specify the file.
        /// </summary>
        /// <param name="importer">The importer to create the template for.</param>
        /// <param name="name">The name of the template.</param>
        /// <param name="fields">The fields to generate the template for.</param>
        public static void DownloadTemplate(this DataImporterBase importer, string name, IEnumerable<DataImportField> fields)
        {
            // With no URI or view, the remembered folder is looked up under the template name
            // alone, through the same prefix key.
            DownloadTemplateInternal(importer, null, null, name, name, fields);
        }

        /// <summary>
        /// Generate the template for the specified data importer.
        /// This method will show a save file dialog to let the user specify the file.
        /// </summary>
        /// <param name="importer">The importer to create the template for.</param>
        /// <param name="uri">The URI to load/save the configuration for.</param>
        /// <param name="viewId">The ERP view to load/save the configuration for.</param>
        /// <param name="actionName">The action name to load/save the configuration for.</param>
        /// <param name="name">The name of the template.</param>
        /// <param name="fields">The fields to generate the template for.</param>
        public static void DownloadTemplateInternal(this DataImporterBase importer, string uri, int? viewId, string actionName, string name, IEnumerable<DataImportField> fields)
        {
            var dlg = new SaveFileDialog { DefaultExt = importer.Extension, FileName = name, Filter = importer.FileFilter };
            // The folder last used for this connection, view and action becomes the dialog's
            // starting folder. It is saved again after a successful choice.
            var initDir = ConfigHelper.GetConfigurationFallback(uri, viewId, CONF_PREFIX + actionName);
            if (!string.IsNullOrEmpty(initDir))
            {
                dlg.InitialDirectory = initDir;
            }

            if (dlg.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(dlg.FileName))
                {
                    Logging.WriteInfo("FileImportHelper:Download Template {0} to {1}", name, dlg.FileName);
                    var files = Path.GetDirectoryName(dlg.FileName);
                    ConfigHelper.SetConfigurationFallback(uri, viewId, CONF_PREFIX + actionName, files);
                }

                // File.Create overwrites an existing file. The save dialog is left to ask the user
                // about overwriting.
                using (var fs = File.Create(dlg.FileName))
                {
                    importer.CreateTemplate(fs, fields);
                }
            }
        }

        /// <summary>
        /// Do the file import specified by the view and action.
        /// </summary>
        /// <param name="view">The view to load the config from.</param>
        /// <param name="helperService">The ERP Helper service.</param>
        /// <param name="addon">The connection addon.</param>
        /// <param name="action">The action to perform.</param>
        public static void DoImport(ERPView view, ISMEHelperService helperService, ConnectionAddon addon, ERPViewAction action)
        {
            var cfg = view.ImportConfig.FirstOrDefault(c => c.Type == action.ActionParameter);
            if (cfg != null && action != null)
            {
                var dlg = new OpenFileDialog();
                var fModel = ImportModelFactory.SUPPORTED_TYPES.FirstOrDefault(t => t.ImportType == cfg.Type);
                // Every configured Type is expected to appear in SUPPORTED_TYPES; if it does not,
                // fModel is null and this line throws.
                dlg.Filter = fModel.Filter;
                dlg.Multiselect = true;
                dlg.CheckFileExists = true;
                var initDir = ConfigHelper.GetConfigurationFallback(addon?.Connection?.URI?.ToString(), view?.Id, CONF_PREFIX + action.ActionName);
                if (!string.IsNullOrEmpty(initDir))
                {
                    dlg.InitialDirectory = initDir;
                }

                if (dlg.ShowDialog() == true)
                {
                    // The folder is saved only when a file name exists. The import itself runs for
                    // every selected file in FileNames.
                    if (!string.IsNullOrEmpty(dlg.FileName))
                    {
                        Logging.WriteInfo("FileImportHelper:Do Import for View {0} with type {1} and file {2} ", cfg.Name, cfg.Type, dlg.FileName);
                        var file = Path.GetDirectoryName(dlg.FileName);
                        ConfigHelper.SetConfigurationFallback(addon?.Connection?.URI?.ToString(), view?.Id, CONF_PREFIX + action.ActionName, file);
                    }

                    var result = new WaitWindowStatus();
                    result.WaitMessage = tr._("DMS/ERP/Model - Import");
                    var err = new OutValueHolder();
                    // The import runs on the thread pool so that the wait window stays responsive.
                    // The error text comes back through the holder, because a task can return only
                    // one value.
                    var work = Task.Run(() => CatchImportError(() =>
                    {
                        var providers = dlg.FileNames.Select(f => new FileStreamProvider(f)).ToArray();
                        return DoImportInternal(providers, cfg, addon, action, new WaitWindowProgressModel(result, helperService), err);
                    }, err));
                    WaitWindow.Show(result, work, helperService);
                    // Reading Result blocks until the task is done. WaitWindow.Show is called
                    // first and handles the wait while the task runs. The err holder is read only
                    // after that, once the background work has written it.
                    if (!work.Result)
                    {
                        Logging.WriteError(err.Value);
                        helperService.ShowMessage(
                            tr._("DMS/Model/GeneralInfo - Error while importing file ({0})", err.Value),
                            tr._("DMS/ERP - Error"),
                            MessageButton.OK,
                            MessageIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Do the file import specified by the view and action.
        /// </summary>
        /// <param name="strProvider">The String provider.</param>
        /// <param name="view">The view to load the config from.</param>
        /// <param name="helperService">The ERP Helper service.</param>
        /// <param name="addon">The connection addon.</param>
        /// <param name="action">The action to perform.</param>
        /// <param name="cfg">The config to use.</param>
        public static void DoImport(IStreamProvider[] strProvider, ERPView view, ISMEHelperService helperService, ConnectionAddon addon, ERPViewAction action, ERPFileImportConfig cfg)
        {
            if (cfg != null && action != null)
            {
                Logging.WriteInfo("FileImportHelper:Do Import for View {0} with type {1} and drag and drop", cfg.Name, cfg.Type);
                var result = new WaitWindowStatus();
                result.WaitMessage = tr._("DMS/ERP/Model - Import");
                var err = new OutValueHolder();
                var work = Task.Run(() => CatchImportError(() => DoImportInternal(strProvider, cfg, addon, action, new WaitWindowProgressModel(result, helperService), err), err));
                WaitWindow.Show(result, work, helperService);
                if (!work.Result)
                {
                    Logging.WriteError(err.Value);
                    helperService.ShowMessage(
                        tr._("DMS/Model/GeneralInfo - Error while importing file ({0})", err.Value),
                        tr._("DMS/ERP - Error"),
                        MessageButton.OK,
                        MessageIcon.Error);
                }
            }
        }

        private static async Task<bool> CatchImportError(Func<Task<bool>> import, OutValueHolder err)
        {
            try
            {
                return await import();
            }
            catch (Exception ex)
            {
                // An import that throws fails like one that reports its error, with the message in err.
                Logging.WriteException(ex);
                err.Value = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Does the activity in the background to import the file.
        /// </summary>
        /// <param name="strProvider">The String provider.</param>
        /// <param name="cfg">The import config.</param>
        /// <param name="addon">The connection addon.</param>
        /// <param name="action">The action that wanted to perform the import.</param>
        /// <param name="prog">The progress for the process.</param>
        /// <param name="err">The error result.</param>
        /// <returns>A task which returns true if the import was successful or false if it failed. The error message is in <paramref name="err"/>.</returns>
        private static async Task<bool> DoImportInternal(IStreamProvider[] strProvider, ERPFileImportConfig cfg, ConnectionAddon addon, ERPViewAction action, IProgressStatus prog, OutValueHolder err)
        {
            using (var importer = DataImporterFactory.GetImporterForType(cfg.Type, cfg.Config))
            {
                DataImportField[] header = null;
                var lines = new List<string[]>();
                foreach (var stream in strProvider)
                {
                    string[][] newLines;
                    DataImportField[] hdr;
                    string error;
                    using (var fs = stream.GetStream())
                    {
                        // The second argument is false, and the stream is disposed here by its own
                        // using block once the data has been read.
                        importer.SetStream(fs, false);
                        importer.GetData(null, out newLines, out hdr, out error);
                    }

                    // One unreadable file ends the whole batch before anything is uploaded, so the
                    // import is all or nothing on the client side.
                    if (!string.IsNullOrEmpty(error))
                    {
                        err.Value = error;
                        return false;
                    }

                    // The first file sets the reference header. Every later file must have the
                    // same InternalNames in the same order, or the merged rows would not line up
                    // under one header.
                    if (header == null)
                    {
                        header = hdr;
                    }
                    else if (!CompareHeaders(header, hdr))
                    {
                        err.Value = tr._("DMS/ERP/Model - Unable to import multiple files due to different columns");
                        return false;
                    }

                    lines.AddRange(newLines);
                }

                // Only configured fields missing from the file are an error; extra columns in the
                // file are allowed and get uploaded too. A null header, such as when no provider
                // was given, also fails this check, with an empty missing list.
                if (!CheckHeader(cfg.ImportFields.Select(f => new DataImportField(f.InternalName, f.DisplayName)).ToArray(), header, out var missingHeaders))
                {
                    err.Value = GetErrorMessageMissing(missingHeaders);
                    return false;
                }

                // Column names sent to the server come from the file header, not from the config,
                // so the order of the values in each row matches the file.
                await addon.ERPConnection.ImportData(cfg.Name, action.DialogRef, header.Select(h => h.InternalName).ToArray(), lines.ToArray(), prog);
                return true;
            }
        }

        /// <summary>
        /// Gets the error message for missing fields.
        /// </summary>
        /// <param name="missing">The missing fields.</param>
        /// <returns>The error message.</returns>
        public static string GetErrorMessageMissing(IEnumerable<DataImportField> missing)
        {
            var parts = new List<string>();
            parts.Add(tr._("DMS/ERP/Importer/Error - Import can not be performed due to because of missing fields in the import file."));
            if (missing != null && missing.Any())
            {
                parts.Add(tr._("DMS/ERP/Importer/Error - Please make sure the file contains the following columns:"));
                // Fields are sorted by display name so the list is stable. Fields with neither
                // name set are left out of the list, although the general message is still shown.
                foreach (var item in missing.OrderBy(n => n.DisplayName))
                {
                    if (!string.IsNullOrEmpty(item.DisplayName))
                    {
                        parts.Add("    - " + item.DisplayName);
                    }
                    else if (!string.IsNullOrEmpty(item.InternalName))
                    {
                        parts.Add("    - " + item.InternalName);
                    }
                }
            }

            return string.Join(Environment.NewLine, parts);
        }

        /// <summary>
        /// Compares the headers.
        /// </summary>
        /// <param name="a">The first header.</param>
        /// <param name="b">The second header.</param>
        /// <returns>True if the headers are equal.</returns>
        private static bool CompareHeaders(DataImportField[] a, DataImportField[] b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            if (a.Length != b.Length)
            {
                return false;
            }

            for (int i = 0; i < a.Length; i++)
            {
                // Only InternalName and position are compared. Columns with different display
                // names but the same internal names count as equal.
                if (a[i].InternalName != b[i].InternalName)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the header in the actual import file with the one in the config.
        /// </summary>
        /// <param name="cfgHeader">The header in the config.</param>
        /// <param name="fileHeader">The header in the file.</param>
        /// <param name="missingHeader">The missing headers</param>
        /// <returns>True if every configured header exists in the file otherwise false.</returns>
        public static bool CheckHeader(DataImportField[] cfgHeader, DataImportField[] fileHeader, out DataImportField[] missingHeader)
        {
            // missingHeader is set before the null check, so callers always get an array and never
            // null.
            missingHeader = new DataImportField[0];
            if (cfgHeader == null || fileHeader == null)
            {
                return false;
            }

            var result = true;
            var missF = new List<DataImportField>();
            foreach (var cfgF in cfgHeader)
            {
                // Presence is matched by InternalName alone and in any position. Display names do
                // not matter here.
                if (!fileHeader.Any(f => f.InternalName == cfgF.InternalName))
                {
                    missF.Add(cfgF);
                    result = false;
                }
            }

            missingHeader = missF.ToArray();
            return result;
        }

        /// <summary>
        /// Check if an <see cref="MgmtImportConfiguration"/> has any changes compared to its initial state.
        /// </summary>
        /// <param name="lhs">The first object.</param>
        /// <param name="rhs">The second object.</param>
        /// <returns>True if there were any changes, false if no change.</returns>
        public static bool HasChanges(this MgmtImportConfiguration lhs, MgmtImportConfiguration rhs)
        {
            // Two references to the same instance, or two nulls, count as unchanged. A single null
            // against a non-null object counts as changed.
            if (lhs == rhs)
            {
                return false;
            }

            if (lhs == null || rhs == null)
            {
                return true;
            }

            if (rhs.DBConflictType != lhs.DBConflictType ||
                rhs.DBKeyExpression != lhs.DBKeyExpression ||
                rhs.DBKeyField != lhs.DBKeyField ||
                rhs.FileConflictType != lhs.FileConflictType ||
                rhs.FileKeyExpression != lhs.FileKeyExpression ||
                rhs.FileKeyField != lhs.FileKeyField ||
                rhs.ImportConfigJson != lhs.ImportConfigJson ||
                rhs.IconName != lhs.IconName ||
                rhs.DisplayName != lhs.DisplayName ||
                rhs.IsActiveExpression != lhs.IsActiveExpression ||
                rhs.DisplayNameConfig != lhs.DisplayNameConfig ||
                rhs.ImportType != lhs.ImportType)
            {
                return true;
            }

            // Having field lists on one side only counts as a change. An empty list and a null
            // list are therefore different.
            if (rhs.ImportFields == null != (lhs.ImportFields == null))
            {
                return true;
            }

            if (rhs.ImportFields != null && lhs.ImportFields != null)
            {
                // The field list uses default equality and is order-sensitive, so reordering the
                // fields counts as a change.
                if (!rhs.ImportFields.SequenceEqual(lhs.ImportFields))
                {
                    return true;
                }
            }

            if (rhs.FieldConfig == null != (lhs.FieldConfig == null))
            {
                return true;
            }

            if (rhs.FieldConfig != null && lhs.FieldConfig != null)
            {
                // Field configs are compared in order with FieldImportConfigurationComparer, not
                // by reference.
                if (!rhs.FieldConfig.SequenceEqual(lhs.FieldConfig, new FieldImportConfigurationComparer()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the data of the input.
        /// </summary>
        /// <param name="headers">The headers of the file.</param>
        /// <param name="data">The actual data to get.</param>
        /// <returns>The raw entities.</returns>
        public static ObservableCollection<object> GetData(DataImportField[] headers, string[][] data)
        {
            var itemsSource = new ObservableCollection<object>();
            // An empty but non-null data set still yields one row with every header mapped to
            // null, so a grid bound to the result shows the columns. A null data set is not caught
            // here and reaches the loop below.
            if (data != null && !data.Any())
            {
                itemsSource.Add(BuildObj(new string[headers.Length], headers));
                return itemsSource;
            }

            foreach (var line in data)
            {
                itemsSource.Add(BuildObj(line, headers));
            }

            return itemsSource;
        }

        /// <summary>
        /// Builds the data object.
        /// </summary>
        /// <param name="input">The input row.</param>
        /// <param name="headers">The headers.</param>
        /// <returns>The object containing the named values.</returns>
        private static object BuildObj(string[] input, DataImportField[] headers)
        {
            var collection = new ExpandoObject() as IDictionary<string, object>;
            // Rows shorter or longer than the header are cut to the shorter length: a row with 3
            // values under 5 headers fills only the first 3 keys, and extra values past the header
            // are dropped.
            var max = Math.Min(input.Length, headers.Length);
            for (int i = 0; i < max; i++)
            {
                var val = input[i];
                if (!string.IsNullOrEmpty(val))
                {
                    // Line breaks are folded to a bare carriage return before trimming, so
                    // "a\r\nb" and "a\nb" both become "a\rb" and every value uses one break form.
                    val = val.Replace("\r\n", "\r").Replace("\n", "\r").Replace("\r", "\r").Trim();
                }

                // When two headers share an InternalName, the later column overwrites the earlier
                // value in the expando object.
                collection[headers[i].InternalName] = val;
            }

            return collection;
        }

        /// <summary>
        /// Do the xml file import specified by the view and action.
        /// </summary>
        /// <param name="parent">The parent owning the action.</param>
        /// <param name="action">The action to perform.</param>
        public static void DoXmlImport(TableViewModel parent, ERPViewAction action)
        {
            if (action != null)
            {
                var confActionName = CONF_PREFIX + action.ActionName;
                var dlg = new OpenFileDialog();
                dlg.Filter = tr._("DMS/File - XML Files") + "|*.xml";
                dlg.Multiselect = true;
                dlg.CheckFileExists = true;
                var initDir = ConfigHelper.GetConfigurationFallback(parent.Addon.Connection?.URI?.ToString(), parent?.View?.Id, confActionName);
                if (!string.IsNullOrEmpty(initDir))
                {
                    dlg.InitialDirectory = initDir;
                }

                if (dlg.ShowDialog() == true)
                {
                    var file = Path.GetDirectoryName(dlg.FileName);
                    // The last folder is saved only when it changed, which avoids writing the
                    // settings again for the same directory.
                    if (!string.IsNullOrEmpty(file) && file != initDir)
                    {
                        ConfigHelper.SetConfigurationFallback(parent.Addon.Connection?.URI?.ToString(), parent?.View?.Id, confActionName, file);
                    }

                    var result = new WaitWindowStatus();
                    result.WaitMessage = tr._("DMS/ERP/Model - Import");
                    var work = Task.Run(() => DoInternalXmlImport(result, dlg.FileNames, parent, action));
                    WaitWindow.Show(result, work, parent.HelperService);
                }
            }
            else
            {
                Logging.WriteWarn("Called Import from XML File with null parameter");
            }
        }

        /// <summary>
        /// Do the xml import async.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="files">The files.</param>
        /// <param name="parent">The action parent.</param>
        /// <param name="action">The action.</param>
        /// <returns>A task.</returns>
        private static async Task DoInternalXmlImport(WaitWindowStatus results, string[] files, TableViewModel parent, ERPViewAction action)
        {
            if (files == null || !files.Any())
            {
                Logging.WriteError("DoXMLImport: No files");
                return;
            }

            // Duplicate paths are dropped so the same file is not imported twice; only the count
            // of dropped paths is logged.
            var distinctFiles = files.Distinct().ToArray();
            Logging.WriteInfo("DoXMLImport for Model {0} from file(s) {1}", parent.DisplayName, string.Join(", ", distinctFiles));
            if (distinctFiles.Length < files.Length)
            {
                Logging.WriteInfo("  Number of duplicate elements {0}", files.Length - distinctFiles.Length);
            }

            IDictionary<string, ResXImportEntityCollection> entities = null;
            try
            {
                entities = new XmlExtractor(() => parent.Addon.ERPConnection, parent.Addon.RootItem.RootProps.RootActions.Where(a => a.ActionParameter == ActionParameter.TriggerImport && a.ActionType == ERPActionType.ButtonAction))
                                .GetXmlImportEntities(distinctFiles, true, action);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                // The background task is not on the UI thread, so message boxes are marshalled
                // through the dispatcher.
                parent.HelperService.ThreadDispatcher.Invoke(() => parent.HelperService.ShowMessage(tr._("DMS/ERP/Model - Error while importing: {0}", ex.Message), tr._("DMS/ERP/Model - Error"), MessageButton.OK, MessageIcon.Warning));
                return;
            }

            // Each XML file that produced entities gets a fresh GUID as its transaction id, which
            // is how a server result is mapped back to its source file.
            var transactionMap = entities?.Keys?.ToDictionary(a => Guid.NewGuid().ToString(), a => a);
            // Files that produced no entities are counted as failures from the start. When nothing
            // produced entities, every distinct file is in this failure set.
            var merge = transactionMap?.Any() == true ? distinctFiles.Where(a => !transactionMap.Values.Contains(a)) : distinctFiles;
            // Every entry in this dictionary is treated as a failed file, even those created here
            // with ErrorCode 0. Server results are added below only when their Type is non-zero.
            var result = merge?.ToDictionary(v => v, v => new ResXImportResult { ErrorCode = 0 }) ?? new Dictionary<string, ResXImportResult>();
            // The temporary file is created before the try block so that the finally block always
            // deletes it, even on the paths that write nothing into it.
            var tmpFile = Path.GetTempFileName();
            try
            {
                if (transactionMap?.Any() == true)
                {
                    using (var resxFile = new ResXImportFile())
                    {
                        foreach (var item in transactionMap)
                        {
                            resxFile.AddEntities(item.Key, entities[item.Value].Entities.ToArray(), entities[item.Value].Data);
                        }

                        resxFile.SaveTo(tmpFile);
                    }

                    using (var fs = new FileStream(tmpFile, FileMode.Open))
                    {
                        var serverResults = await parent.Addon.ERPConnection.ImportEntities(fs, new WaitWindowProgressModel(results, parent.HelperService));
                        // A null or empty server result is reported, but the files are not added
                        // to the failure set, so the summary below can still end up showing
                        // nothing.
                        if (serverResults == null || !serverResults.Any())
                        {
                            Logging.WriteError("Empty result while importing from files");
                            parent.HelperService.ThreadDispatcher.Invoke(() => parent.HelperService.ShowMessage(tr._("DMS/ERP/Model - Error while importing from XML"), tr._("DMS/ERP/Model - Error"), MessageButton.OK, MessageIcon.Warning));
                        }
                        else
                        {
                            foreach (var item in serverResults.Where(a => a.Type != RequestResultType.Ok))
                            {
                                // Add throws if a transaction id maps to a file that is already in
                                // the dictionary. That exception is caught below and shown as a
                                // general import error.
                                result.Add(transactionMap[item.TransactionId], item);
                            }
                        }
                    }
                }

                foreach (var item in result)
                {
                    Logging.WriteError("Error while importing {0}, {1}", item.Key, item.Value.ErrorCode);
                    if (item.Value.Exception != null)
                    {
                        Logging.WriteException(item.Value.Exception);
                    }
                }

                // A total failure means every distinct file is in the failure set. For example, 3
                // files selected with 3 failures show the total-failure message, while 3 files
                // with 1 failure show the partial message.
                if (result.Keys.Count == distinctFiles.Length)
                {
                    Logging.WriteError("TotalFail");
                    var parts = new List<string>() { tr._("DMS/ERP/Model - Error. The total import failed.") };
                    // No more than five exception messages are added, which keeps the message box
                    // a readable size.
                    parts.AddRange(result.Select(item => item.Value?.Exception?.Message).Where(msg => !string.IsNullOrEmpty(msg)).Take(5));
                    var message = string.Join(Environment.NewLine, parts);
                    parent.HelperService.ThreadDispatcher.Invoke(() => parent.HelperService.ShowMessage(message, tr._("DMS/ERP/Model - Error"), MessageButton.OK, MessageIcon.Warning));
                }
                else if (result.Keys.Count > 0)
                {
                    var parts = new List<string>();
                    parts.Add(tr.P_(
                        "DMS/ERP/Model - Error. One file matched but failed to import. It was {0}.",
                        "DMS/ERP/Model - Error. Several files matched but failed to import. The first was {0}.",
                        result.Keys.Count,
                        result.First().Key));
                    parts.AddRange(result.Select(item => item.Value?.Exception?.Message).Where(msg => !string.IsNullOrEmpty(msg)).Take(5));
                    var message = string.Join(Environment.NewLine, parts);
                    parent.HelperService.ThreadDispatcher.Invoke(() => parent.HelperService.ShowMessage(message, tr._("DMS/ERP/Model - Error"), MessageButton.OK, MessageIcon.Warning));
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                parent.HelperService.ThreadDispatcher.Invoke(() => parent.HelperService.ShowMessage(tr._("DMS/ERP/Model - Error while importing: {0}", ex.Message), tr._("DMS/ERP/Model - Error"), MessageButton.OK, MessageIcon.Warning));
            }
            finally
            {
                try
                {
                    // A failure to delete the temporary file is ignored so that it cannot hide the
                    // import outcome that has already been reported.
                    File.Delete(tmpFile);
                }
                catch
                {
                    // Nothing to do
                }
            }
        }

        /// <summary>
        /// Holds the error message of a background import.
        /// </summary>
        private sealed class OutValueHolder
        {
            /// <summary>
            /// Gets or sets the error message.
            /// </summary>
            public string Value { get; set; }
        }
    }
}
