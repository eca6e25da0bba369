/*
 * Builds ResX import entity collections for an ERP maintenance dialog, either from XML import
 * files or from XmlImportRoot objects that were already deserialized. Every public overload ends
 * in LoadXmlImportEntities. That method checks file names, deserializes each file, runs
 * VerifyImportActions against the dialog's field list and wraps each accepted file in an
 * XmlImportJob. It then turns each job's entities into ResX actions through LoadXmlImportFile,
 * CreateActions and the Create*Action helpers. Dialog configs, fields and sub-dialog refs are
 * fetched through the connection factory and kept in three per-instance caches that are never
 * cleared. The breakOnError flag decides throughout whether a problem throws, or is logged and the
 * file, entity or action skipped.
 */
using MelnoTec.Common;
using MelnoTec.Common.ResXImport;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MelnoTec.ERP.Util.XmlImporter
{
    /// <summary>
    /// One instance can serve several imports, and its caches keep the dialog lookups from earlier
    /// calls, so ERP-side dialog changes made after the first lookup are not seen by the same
    /// instance.
    /// </summary>
    public class XmlExtractor
    {
        /// <summary>
        /// Leaves the file lock null, so files are opened with a plain read-only FileStream.
        /// </summary>
        public XmlExtractor(Func<ERPConnection> getConn, IEnumerable<ERPViewAction> importActions)
            : this(getConn, importActions, null)
        {
        }
        /// <summary>
        /// importActions is searched later by GetDialogRef to find the dialog behind a sub-dialog
        /// field; the connection factory is called again on each config cache miss rather than once
        /// here.
        /// </summary>
        public XmlExtractor(Func<ERPConnection> conn, IEnumerable<ERPViewAction> importActions, IFileLock fileLock)
        {
            _getConn = conn;
            _importActions = importActions;
            _dialogConfigCache = new Dictionary<int, ERPDialogConfig>();
            _dialogFieldCache = new Dictionary<int, Dictionary<string, ERPDialogField>>();
            _dialogExtRefCache = new Dictionary<int, Dictionary<string, int?>>();
            _fileLock = fileLock;
        }

        /// <summary>
        /// Collects the files from a directory or from a single .xml path via ExtractFiles, and
        /// discards the referenced-file list.
        /// </summary>
        public IDictionary<string, ResXImportEntityCollection> GetXmlImportEntities(string path, bool breakOnError, ERPViewAction viewAct, bool includeSubdirs = false)
        {
            return GetXmlImportEntities(ExtractFiles(path, includeSubdirs), breakOnError, viewAct);
        }
        /// <summary>
        /// Same as the overload above, but also hands back, per file, the external files its value
        /// actions point to.
        /// </summary>
        public IDictionary<string, ResXImportEntityCollection> GetXmlImportEntities(string path, bool breakOnError, ERPViewAction viewAct, out IEnumerable<ReferencedFileData> dataLocations, bool includeSubdirs = false)
        {
            return GetXmlImportEntities(ExtractFiles(path, includeSubdirs), breakOnError, viewAct, out dataLocations);
        }
        public IDictionary<string, ResXImportEntityCollection> GetXmlImportEntities(IEnumerable<string> files, bool breakOnError, ERPViewAction viewAct)
        {
            IEnumerable<ReferencedFileData> dataLocations;
            return LoadXmlImportEntities(files, breakOnError, viewAct, out dataLocations);
        }

        /// <summary>
        /// Skips the file-name checks and deserialization. name becomes the result key, and its
        /// directory is the base for relative paths in value actions, so a bare name with no
        /// directory makes those paths resolve against the process's current directory.
        /// </summary>
        public IDictionary<string, ResXImportEntityCollection> GetXmlImportEntities(XmlImportRoot root, string name, bool breakOnError, ERPViewAction viewAct)
        {
            IEnumerable<ReferencedFileData> dataLocations;
            return
                LoadXmlImportEntities(new[] { new Tuple<string, XmlImportRoot>(name, root) }, breakOnError, viewAct,
                    out dataLocations);
        }

        /// <summary>
        /// Same as above, also returning the referenced files found in root.
        /// </summary>
        public IDictionary<string, ResXImportEntityCollection> GetXmlImportEntities(XmlImportRoot root, string name, bool breakOnError, ERPViewAction viewAct, out IEnumerable<ReferencedFileData> dataLocations)
        {
            return LoadXmlImportEntities(new[] { new Tuple<string, XmlImportRoot>(name, root) }, breakOnError, viewAct,
                out dataLocations);
        }
        public IDictionary<string, ResXImportEntityCollection> GetXmlImportEntities(IEnumerable<string> files, bool breakOnError, ERPViewAction viewAct, out IEnumerable<ReferencedFileData> dataLocations)
        {
            return LoadXmlImportEntities(files, breakOnError, viewAct, out dataLocations);
        }

        /// <summary>
        /// Validates the names and reads each file into an XmlImportRoot before handing the pairs
        /// to the tuple overload. A null or empty list always throws, even with breakOnError false.
        /// </summary>
        private IDictionary<string, ResXImportEntityCollection> LoadXmlImportEntities(
            IEnumerable<string> files, bool breakOnError, ERPViewAction viewAction, out IEnumerable<ReferencedFileData> dataLocations)
        {
            #region check arguments
            if (files == null || !files.Any())
            {
                Logging.WriteError("Fehler ({0}): es wurden keine Dateien angegeben!");
                throw new Exception(Translator._("Es wurden keine Dateien angegeben."));
            }

            List<string> validFiles = new List<string>();
            // Duplicate paths are dropped here, so each listed file is read once.
            foreach (string fileName in files.Distinct())
            {
                if (!fileName.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logging.WriteError("Die Datei '{0}' ist keine XML-Datei.", fileName);
                    if (breakOnError)
                        throw new ArgumentException(Translator._("Die Datei '{0}' ist keine XML-Datei.", fileName));
                    continue;
                }
                else if (!Path.IsPathRooted(fileName) || !File.Exists(fileName))
                {
                    // Relative paths fail the rooted check and are reported as missing, so callers
                    // must pass absolute paths.
                    Logging.WriteError("Datei '{0}' existiert nicht", fileName);
                    if (breakOnError)
                        throw new ArgumentException(Translator._("Datei '{0}' existiert nicht", fileName));
                    continue;
                }
                validFiles.Add(fileName);
            }

            // Reached when every name was rejected with breakOnError false; this throws regardless
            // of the flag.
            if (validFiles.Count == 0)
            {
                Logging.WriteError("Fehler ({0}): es wurden keine gültigen Dateien gefunden!");
                throw new Exception(Translator._("Es wurden keine gültigen Dateien gefunden."));
            }
            #endregion

            var fileInputs = new List<Tuple<string, XmlImportRoot>>();
            foreach (var filePath in validFiles)
            {
                XmlImportRoot inputFile = null;
                try
                {
                    // Deserialize throws both for unreadable XML and for roots without entities;
                    // with breakOnError false the exception is only logged.
                    using (var stream = OpenFileStream(filePath))
                        inputFile = Deserialize(stream);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    if (breakOnError)
                        throw;
                }

                // A failed file is still added, with a null root, so the tuple overload logs it as
                // unparsable and skips it.
                fileInputs.Add(new Tuple<string, XmlImportRoot>(filePath, inputFile));
            }

            return LoadXmlImportEntities(fileInputs, breakOnError, viewAction, out dataLocations);
        }
        /// <summary>
        /// Runs the main pipeline in two passes: the first verifies every input and builds
        /// XmlImportJobs, the second converts each job. Data locations are produced in the first
        /// pass and flagged with HasReadError in the second.
        /// </summary>
        private IDictionary<string, ResXImportEntityCollection> LoadXmlImportEntities(
            IEnumerable<Tuple<string, XmlImportRoot>> inputs, bool breakOnError, ERPViewAction viewAction, out IEnumerable<ReferencedFileData> dataLocations)
        {
            // check arguments
            if (GetDialogConfig(viewAction.DialogRef) == null)
            {
                // A missing dialog config always throws, because no field can be checked without
                // it; GetDialogConfig caches the null too, so later calls see the same result.
                Logging.WriteError("Fehler ({0}): Dialog-Dialog ist null!");
                throw new Exception(Translator._("Dialog-Konfig ist null."));
            }

            var dataLocs = new List<ReferencedFileData>();
            var loadedFiles = new List<XmlImportJob>();
            //Parse all files 
            foreach (var importFile in inputs)
            {
                var filePath = importFile.Item1;
                var inputFile = importFile.Item2;

                //Null Files
                if (inputFile == null)
                {
                    Logging.WriteError("Konnte Datei '{0}' nicht parsen", filePath);
                    if (breakOnError)
                        throw new Exception(Translator._("Konnte Datei '{0}' nicht parsen.", filePath));
                    continue;
                }

                //Files without entites are invalid
                if (inputFile.Entities == null || !inputFile.Entities.Any())
                {
                    // Only roots passed in directly can reach this, since Deserialize already
                    // rejects files without entities.
                    Logging.WriteError("XML-Datei '{0}' enthält keine XML-Objekte (XmlImportEntity)!", filePath);
                    if (breakOnError)
                        throw new Exception(Translator._("XML-Datei '{0}' enthält keine XML-Objekte (XmlImportEntity).", filePath));
                    continue;
                }

                XmlImportEntity[] invalidEntities;
                Dictionary<int, Tuple<string, string>[]> refereces;
                // Checks all actions, including those nested in external-reference entities, and
                // collects the external files that value actions point at.
                VerifyImportActions(filePath, inputFile.Entities, viewAction.DialogRef, breakOnError, out invalidEntities, out refereces);

                // The file is recorded with its distinct referenced paths before the
                // invalid-entity check, so a file later skipped for invalid content still shows up
                // in dataLocations.
                if (refereces != null && refereces.Any())
                {
                    dataLocs.Add(new ReferencedFileData()
                    {
                        File = filePath,
                        References = refereces.Values.SelectMany(x => x).Select(x => x.Item2).Distinct().ToList(),
                    });
                }

                // Both branches skip the whole file, so with breakOnError false one bad entity
                // also drops all of the file's valid ones; the first branch only changes the log
                // message when every entity is invalid.
                if (invalidEntities.Any())
                {
                    if (invalidEntities.Length == inputFile.Entities.Length)
                    {
                        Logging.WriteError("XML-Datei '{0}' enthält keine gültigen XML-Objekte (XmlImportEntity).", filePath);
                        if (breakOnError)
                            throw new Exception(Translator._("XML-Datei '{0}' enthält keine gültigen XML-Objekte (XmlImportEntity).", filePath));
                        continue;
                    }

                    Logging.WriteError("Die Datei '{0}' enthält ungültige Objekte.", filePath);
                    if (breakOnError)
                        throw new Exception(Translator._("Die Datei '{0}' enthält ungültige Objekte.", filePath));
                    continue;
                }

                // Without a Culture attribute, values are parsed with the invariant culture, so
                // decimals use a dot as the separator.
                CultureInfo culture = CultureInfo.InvariantCulture;
                if (!string.IsNullOrWhiteSpace(inputFile.Culture))
                {
                    try
                    {
                        // GetCultureInfo throws for a culture name it does not know; the catch
                        // logs it and skips the file.
                        culture = CultureInfo.GetCultureInfo(inputFile.Culture);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteError("Datei '" + filePath + "': Im Attribut 'Culture' der XML wurde ein ungültiger Wert gefunden '" + inputFile.Culture + "'!", ex);
                        if (breakOnError)
                            throw new Exception(Translator._("Im Attribut 'Culture' der XML wurde ein ungültiger Wert gefunden '{0}'", inputFile.Culture), ex);
                        continue;
                    }

                    if (culture == null)
                    {
                        Logging.WriteError("Datei '" + filePath + "': Im Attribut 'Culture' der XML wurde ein ungültiger Wert gefunden '" + inputFile.Culture + "'!");
                        if (breakOnError)
                            throw new Exception(Translator._("Im Attribut 'Culture' der XML wurde ein ungültiger Wert gefunden '{0}'", inputFile.Culture));
                        continue;
                    }
                }
                // The job keeps what the conversion pass needs: the dialog ref for RefId and field
                // lookup, the file's directory for relative paths, and the culture for parsing.
                var job = new XmlImportJob();
                job.SetFilePath(filePath);
                job.SetCulture(culture);
                job.SetDialogRef(viewAction.DialogRef);
                job.SetDirectory(Path.GetDirectoryName(filePath));
                // Where is deferred, so the filter runs again each time GetEntities is enumerated;
                // at this point invalidEntities is empty, so every entity passes.
                job.SetEntities(inputFile.Entities.Where(x => !invalidEntities.Contains(x)));
                loadedFiles.Add(job);
            }

            // Assigned before the conversion loop so that the FileLockedException handler below
            // can mark entries in it.
            dataLocations = dataLocs;

            //Parse to ERP objects
            var resxEntites = new Dictionary<string, ResXImportEntityCollection>();
            foreach (var param in loadedFiles)
            {
                ResXImportEntityCollection resx = null;
                try
                {
                    // CreateActions passes FileLockedException through unwrapped, which is what
                    // lets the first handler tell it apart from other conversion failures.
                    resx = LoadXmlImportFile(param);
                }
                catch (FileLockedException ex)
                {
                    Logging.WriteError("Datei '" + param.GetFilePath() + "': Die Datei ist nicht verfügbar.", ex);

                    // Matches the job's path against the data locations case-insensitively and
                    // flags the file's entry as unreadable, if the file has one.
                    var refData = dataLocations.Where(x => 
                        string.Equals(x.File, param.GetFilePath(), StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault();

                    if (refData != null)
                        refData.HasReadError = true;

                    if (breakOnError)
                        throw new Exception(Translator._("Die Datei '{0}' ist nicht verfügbar. {1}", param.GetFilePath(), ex.Message), ex);
                    continue;
                }
                catch (Exception ex)
                {
                    Logging.WriteError("Datei '" + param.GetFilePath() + "': Fehler beim Verarbeiten der Datei.", ex);
                    if (breakOnError)
                        throw new Exception(Translator._("Fehler beim Verarbeiten der Datei '{0}': {1}", param.GetFilePath(), ex.Message), ex);
                    continue;
                }

                // LoadXmlImportFile returns null only when the job has no entities.
                if (resx == null)
                {
                    Logging.WriteError("Datei '" + param.GetFilePath() + "': Datei enthält keine Objekte.");
                    if (breakOnError)
                        throw new Exception(Translator._("Datei '{0}' enthält keine Objekte", param.GetFilePath()));
                    continue;
                }

                // Results are keyed by file path, or by the name given with a root.
                resxEntites.Add(param.GetFilePath(), resx);
            }

            return resxEntites;
        }

        /// <summary>
        /// Turns a directory or a single .xml file path into a file list. A path that is neither,
        /// or a directory with no matching files, throws regardless of breakOnError.
        /// </summary>
        private string[] ExtractFiles(string path, bool includeSubdirs)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) != -1)
                throw new ArgumentException(Translator._("Ungültiger Dateipfad."));

            string[] files = null;
            if (Directory.Exists(path))
            {
                // SearchOption decides whether subfolders are scanned; each returned name is
                // checked again for its .xml ending and for existence in LoadXmlImportEntities.
                files = Directory.GetFiles(path, "*.xml", includeSubdirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            }
            else if (File.Exists(path) && path.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
            {
                files = new[] { path };
            }

            if (files == null || !files.Any())
                throw new Exception(Translator._("Es wurden keine Dateien angegeben."));

            return files;
        }

        /// <summary>
        /// Caches the config per dialog ref, including a null result, so a missing dialog costs
        /// only one connection call.
        /// </summary>
        private ERPDialogConfig GetDialogConfig(int dialogRef)
        {
            ERPDialogConfig config;
            if (!_dialogConfigCache.TryGetValue(dialogRef, out config))
            {
                config = _getConn().GetDialog(dialogRef);
                _dialogConfigCache[dialogRef] = config;
            }

            return config;
        }
        /// <summary>
        /// Looks up a field on a dialog by exact name. The per-dialog entry has three states: no
        /// key means the dialog was never asked for; a null value means it was asked for and is
        /// unavailable; a dictionary holds earlier answers, including null for fields that do not
        /// exist.
        /// </summary>
        private ERPDialogField GetDialogField(int dialogRef, string fieldName)
        {
            Dictionary<string, ERPDialogField> dialogFields = null;
            ERPDialogField field = null;
            if (_dialogFieldCache.TryGetValue(dialogRef, out dialogFields))
            {
                // A cached null field counts as a hit, so a missing field is logged only once per
                // dialog.
                if (dialogFields?.TryGetValue(fieldName, out field) == true)
                    return field;

                if (dialogFields == null)
                    return null;
            }
            else
            {
                // This null placeholder stays if the dialog turns out to be missing, which makes
                // later lookups on that dialog return null at once.
                _dialogFieldCache.Add(dialogRef, null);
            }

            //Dialog holen
            var dialog = GetDialogConfig(dialogRef);
            if (dialog == null)
            {
                Logging.WriteError("Feld '{0}' kann nicht verifiziert werden, kein Dialog-Objekt!", fieldName);
                return null;
            }

            if (dialogFields == null)
            {
                dialogFields = new Dictionary<string, ERPDialogField>();
                _dialogFieldCache[dialogRef] = dialogFields;
            }
            // string.Equals without a comparison argument is ordinal, so field names must match in
            // case.
            field = dialog.Fields?.FirstOrDefault(x => string.Equals(x.FieldName, fieldName));

            if (field == null)
            {
                Logging.WriteError("Feld '{0}' existiert nicht!", fieldName);
            }

            // Add cannot clash here, because the name was not found in dialogFields above.
            dialogFields.Add(fieldName, field);
            return field;
        }
        /// <summary>
        /// Resolves the dialog ref behind a sub-dialog field. It reads the field's DialogField
        /// config entry, finds the import action named after that entry, and takes that action's
        /// DialogRef. It uses the same null-placeholder cache layout as GetDialogField.
        /// </summary>
        private int? GetDialogRef(int dialogRef, string extRefField)
        {
            Dictionary<string, int?> refDic = null;
            int? extRef = null;
            if (_dialogExtRefCache.TryGetValue(dialogRef, out refDic))
            {
                if (refDic?.TryGetValue(extRefField, out extRef) == true)
                    return extRef;

                if (refDic == null)
                    return null;
            }
            else
            {
                _dialogExtRefCache.Add(dialogRef, null);
            }

            var field = GetDialogField(dialogRef, extRefField);
            //Feld ref wird nur für Darstellung von Ext Ref benötigt!
            if (field == null || field.DataType != ERPDataType.SubDialog)
            {
                Logging.WriteError("Feld '{0}' existiert nicht!", extRefField);
                return null;
            }

            if (refDic == null)
            {
                refDic = new Dictionary<string, int?>();
                _dialogExtRefCache[dialogRef] = refDic;
            }

            //insert is only used if import does not return null
            refDic.Add(extRefField, null);

            // From here on, a failure leaves the null entry added just above in place, so later
            // calls for this field return null without repeating the lookup.
            string fieldName;
            // The config value names the import action to use. For example, DialogField 'Pos'
            // selects the action named 'Pos' with type DialogConfig and parameter 'Reference', and
            // that action's DialogRef becomes the result.
            if (!field.Config.TryGetValue("DialogField", out fieldName) || string.IsNullOrEmpty(fieldName))
            {
                Logging.WriteError("Feld '{0}' kann nicht auf Sub Dialog referenzieren!", extRefField);
                return null;
            }

            //call dialog for complete field
            var action = _importActions.FirstOrDefault(x => x.ActionName == fieldName && x.ActionType == ERPActionType.DialogConfig && x.ActionParameter == "Reference");
            if (action == null)
            {
                Logging.WriteError("Sub-Dialog '{0}' wurde nicht gefunden!", extRefField);
                return null;
            }

            extRef = action.DialogRef;
            // The target dialog must also load; otherwise the field is treated as unresolvable.
            if (GetDialogConfig(extRef.Value) == null)
            {
                Logging.WriteError("Sub-Dialog '{0}' (ref '{1}') ist nicht verfügbar!", extRefField, extRef);
                return null;
            }

            // Only a fully resolved ref replaces the cached null.
            refDic[extRefField] = extRef;

            return extRef;
        }

        /// <summary>
        /// Throws when the stream cannot be read into an XmlImportRoot or when the root has no
        /// entities; callers either log these or rethrow them.
        /// </summary>
        private XmlImportRoot Deserialize(Stream i_stream)
        {
            var serializer = new XmlSerializer(typeof(XmlImportRoot));

            var res = serializer.Deserialize(i_stream) as XmlImportRoot;

            if (res == null)
                throw new Exception(Translator._("Die XML konnte nicht korrekt gelesen werden"));

            if (res.Entities == null || res.Entities.Length == 0)
                throw new Exception(Translator._("XML enthält keine Entities"));

            return res;
        }

        /// <summary>
        /// Recursively checks each entity's actions against the fields of dialog viewRef and
        /// collects external files. An entity counts as invalid if any of its actions is invalid,
        /// and an external-reference action is invalid if any of its nested entities is. References
        /// are grouped by the dialog ref whose field holds the file path.
        /// </summary>
        private void VerifyImportActions(string filePath, XmlImportEntity[] entities, int viewRef, bool breakOnError,
            out XmlImportEntity[] invalidEntities, out Dictionary<int, Tuple<string, string>[]> refereces
        )
        {
            var correctedActions = new Dictionary<XmlImportAction, ERPDialogField>();
            var invalidEnitites = new List<XmlImportEntity>();
            var references = new Dictionary<int, List<Tuple<string, string>>>();

            // The finally block fills both out parameters even on the early return, or when
            // breakOnError makes a check throw.
            try
            {
                if (entities == null || !entities.Any())
                    return;

                var invalidActions = new List<XmlImportAction>();
                // Logs and marks an action. invalidActions is cleared per entity, so it only tells
                // whether the current entity has a bad action.
                Action<XmlImportAction, string> addInvalidAction = (invalidAction, message) =>
                {
                    invalidActions.Add(invalidAction);

                    var errorDetails = string.IsNullOrWhiteSpace(invalidAction.FieldName) ? "Zugriff auf " : "Aktion zu Feld \"" + invalidAction.FieldName + "\"";

                    // A null or blank message falls back to the generic 'ist ungültig!' text.
                    Logging.WriteError(string.IsNullOrWhiteSpace(message) ? (errorDetails + " ist ungültig!") : (errorDetails + " " + message));
                };

                var fileDir = Path.GetDirectoryName(filePath);

                foreach (var entity in entities)
                {
                    // Entities without actions are accepted as valid.
                    if (entity.Actions == null || !entity.Actions.Any())
                        continue;

                    invalidActions.Clear();
                    foreach (var action in entity.Actions)
                    {
                        if (string.IsNullOrWhiteSpace(action.FieldName))
                        {
                            addInvalidAction(action, "ist kein gültiger Feldname!");
                            if (breakOnError)
                                throw new Exception(Translator._("Aktion beinhaltet keinen gültigen Feldnamen"));
                            continue;
                        }

                        // Field lookups go through the cache, so each missing field name is logged
                        // as not existing only once per dialog.
                        var field = this.GetDialogField(viewRef, action.FieldName);
                        if (field == null)
                        {
                            addInvalidAction(action, "hat keinen Bezug zu ERP!");
                            if (breakOnError)
                                throw new Exception(Translator._("Fehler beim Import: Feld '{0}' ist nicht verfügbar!", action.FieldName));
                            continue;
                        }

                        correctedActions.Add(action, field);

                        if (action is XmlImportValue importValue)
                        {
                            // Only the file-backed field types get a path check here; the other
                            // value types are checked during conversion in CreateValueAction.
                            if (field.DataType == ERPDataType.Blob || field.DataType == ERPDataType.ExtendedReference || field.DataType == ERPDataType.DocumentDirectory)
                            {
                                bool validPath = false;

                                if (string.IsNullOrWhiteSpace(importValue.Value))
                                {
                                    addInvalidAction(action, "hat keinen Dateipfad!");
                                    if (breakOnError)
                                        throw new Exception(Translator._("Aktionsobjekt '{0}' trägt keinen Dateipfad!", importValue.FieldName));
                                    continue;
                                }

                                if (importValue.Value.IndexOfAny(Path.GetInvalidPathChars()) != -1)
                                {
                                    addInvalidAction(action, "hat keinen gültigen Dateipfad '" + importValue.Value + "'!");
                                    if (breakOnError)
                                        throw new Exception(Translator._("Der Dateipfad '{0}' im Aktionsobjekt '{1}' ist ungültig!", importValue.Value, importValue.FieldName));
                                    continue;
                                }

                                // IsPathRooted is wrapped, so a failure counts as a relative path,
                                // which is then combined with the import file's directory.
                                try { validPath = Path.IsPathRooted(importValue.Value); }
                                catch (Exception ex) { Logging.WriteException(ex); }

                                try
                                {
                                    // For example, value 'img\a.png' in a file inside folder imp
                                    // resolves to imp\img\a.png made absolute, with any '..'
                                    // segments collapsed by GetFullPath.
                                    var filePathIn = validPath ? importValue.Value : Path.GetFullPath(Path.Combine(fileDir, importValue.Value));

                                    if (!File.Exists(filePathIn))
                                    {
                                        addInvalidAction(action, "hat einen ungültigen Dateipfad, die Datei existiert nicht: '" + filePathIn + "'!");
                                        if (breakOnError)
                                            throw new Exception(Translator._("Der im Aktionsobjekt '{1}' angegebene Datei existiert nicht! Datei: '{0}'", filePathIn, importValue.FieldName));
                                        continue;
                                    }

                                    // The list for viewRef is created on first use; the null check
                                    // below also covers a null value stored under the key.
                                    if (!references.ContainsKey(viewRef))
                                        references.Add(viewRef, new List<Tuple<string, string>>());

                                    if (references[viewRef] == null) //null prevents add
                                        references[viewRef] = new List<Tuple<string, string>>();

                                    // Each entry pairs the field name with the resolved absolute
                                    // path; the caller keeps only the distinct paths.
                                    references[viewRef].Add(Tuple.Create(action.FieldName, filePathIn));
                                }
                                catch (Exception ex)
                                {
                                    addInvalidAction(action, null);
                                    Logging.WriteException(ex);
                                    if (breakOnError)
                                        throw new Exception(Translator._("Im Aktionsobjekt '{0}' ist der angegeben Dateipfad ungültig: {1}", importValue.FieldName, ex.Message), ex);
                                    continue;
                                }
                            }
                        }
                        else if (action is XmlImportExtReference extRef)
                        {
                            // An external reference must carry at least one entity and must target
                            // a sub-dialog field.
                            if (extRef.Entities == null || extRef.Entities.Any() == false)
                            {
                                addInvalidAction(action, "enthält keine Entities!");
                                if (breakOnError)
                                    throw new Exception(Translator._("In '{0}' wurden keine Entities gefunden!", action.FieldName));
                                continue;
                            }

                            if (field.DataType != ERPDataType.SubDialog)
                            {
                                addInvalidAction(action, "kann keine Entities verwenden!");
                                if (breakOnError)
                                    throw new Exception(Translator._("Entitäten können nicht auf das Feld '{0}' verweisen, da es kein XML Feld vom Datentyp Referenz ist!", action.FieldName));
                                continue;
                            }

                            // Resolves the sub-dialog so that the nested entities can be checked
                            // against that dialog's fields.
                            var extViewRef = GetDialogRef(viewRef, extRef.FieldName);
                            if (extViewRef == null)
                            {
                                addInvalidAction(action, "kann nicht auf den Sub-Dialog zugreifen!");
                                if (breakOnError)
                                    throw new Exception(Translator._("Entitäten können nicht für '{0}' verwendet werden!", action.FieldName));
                                continue;
                            }

                            // Nested entities are checked with the same file path, so their
                            // relative paths also resolve against the outer file's directory.
                            XmlImportEntity[] invEntities = null;
                            Dictionary<int, Tuple<string, string>[]> newReferences = null;

                            //Aktionen überprüfen
                            VerifyImportActions(filePath, extRef.Entities, extViewRef.Value, breakOnError, out invEntities, out newReferences);

                            // Nested references are merged in by dialog ref, so fields of the
                            // sub-dialog keep their own key.
                            foreach (var item in newReferences)
                            {
                                if (!references.ContainsKey(item.Key))
                                    references.Add(item.Key, new List<Tuple<string, string>>());

                                references[item.Key].AddRange(item.Value);
                            }

                            //überprüfe ob XML-Datei korrekte Daten enthält
                            if (invEntities.Length > 0)
                            {
                                // A single invalid nested entity marks the whole
                                // external-reference action invalid, and with it the outer entity.
                                addInvalidAction(action, null);
                            }
                        }
                    }
                    // With breakOnError false, every bad action is logged before the entity is
                    // marked, so one run reports all the problems in an entity.
                    if (invalidActions.Any())
                        invalidEnitites.Add(entity);
                }
            }
            finally
            {
                invalidEntities = invalidEnitites.ToArray();
                refereces = references.ToDictionary(x => x.Key, x => x.Value.ToArray());
            }
        }

        /// <summary>
        /// Turns a job into one ResXImportEntity per XML entity, each creating a new record in the
        /// job's dialog. Actions and their binary data go into the collection's shared Data
        /// dictionary, and nested external-reference data is added there too, by
        /// CreateExtRefAction.
        /// </summary>
        private ResXImportEntityCollection LoadXmlImportFile(XmlImportJob param)
        {
            if (param?.GetEntities() == null || !param.GetEntities().Any())
                return null;

            var resx = new ResXImportEntityCollection();

            foreach (var entity in param.GetEntities())
            {
                var resxEntity = new ResXImportEntity();
                resxEntity.RefId = param.GetDialogRef();
                resxEntity.CreateNewEntity = true;
                resx.Entities.Add(resxEntity);

                if (entity.Actions != null && entity.Actions.Any())
                {
                    // resx.Data is passed down, so nested actions store their data before the
                    // outer action's pair is added here.
                    foreach (var data in CreateActions(entity.Actions, param.GetDialogRef(), param.GetDirectory(), param.GetCulture(), resx.Data))
                    {
                        resxEntity.Actions.Add(data.Key);
                        resx.Data.Add(data);
                    }
                }
            }

            return resx;
        }
        /// <summary>
        /// Maps each XML action to one ResX action plus optional file bytes. Entities with invalid
        /// actions were already dropped by the pipeline, so every problem found here throws.
        /// Exceptions are wrapped with the field name, except FileLockedException, which passes
        /// through unchanged.
        /// </summary>
        private IDictionary<ResXImportAction, byte[]> CreateActions(
            IEnumerable<XmlImportAction> actions, int viewRef, string fileDir, CultureInfo culture, IDictionary<ResXImportAction, byte[]> originalData)
        {
            if (actions == null || !actions.Any())
                return null;

            var actionsAndData = new Dictionary<ResXImportAction, byte[]>();
            foreach (var importAction in actions)
            {
                // The field is looked up in dialog viewRef, which for nested entities is the
                // sub-dialog ref.
                var dialogField = GetDialogField(viewRef, importAction.FieldName);
                if (dialogField == null)
                {
                    if (string.IsNullOrWhiteSpace(importAction.FieldName))
                        throw new Exception(Translator._("Aktionsobjekt wurde nicht im Pflegedialog gefunden!"));
                    else
                        throw new Exception(Translator._("Feld '{0}' wurde nicht im Pflegedialog gefunden!", importAction.FieldName));
                }

                Tuple<ResXImportAction, byte[]> actionResult = null;
                try
                {
                    // Any other action type leaves actionResult null and is rejected below.
                    if (importAction is XmlImportValue importValue)
                        actionResult = CreateValueAction(importValue, dialogField, culture, fileDir);
                    else if (importAction is XmlImportAssign assignAction)
                        actionResult = CreateAssignAction(assignAction);
                    else if (importAction is XmlImportReference refAction)
                        actionResult = CreateRefAction(refAction, dialogField, culture);
                    else if (importAction is XmlImportExtReference extRefAction)
                        actionResult = CreateExtRefAction(extRefAction, dialogField, viewRef, fileDir, culture, originalData);
                }
                catch (FileLockedException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (string.IsNullOrWhiteSpace(importAction?.FieldName))
                        throw new Exception(Translator._("Fehler beim Erstellen der Aktion: {0}.", ex.Message), ex);
                    else
                        throw new Exception(Translator._("Fehler beim Erstellen der Aktion für Feld '{0}': {1}.", importAction.FieldName, ex.Message), ex);
                }
                // This also catches the null that CreateRefAction returns for fields that are not
                // references or that lack view info.
                if (actionResult?.Item1 == null)
                {
                    if (string.IsNullOrWhiteSpace(importAction?.FieldName))
                        throw new Exception(Translator._("Es konnte keine Aktion erstellt werden!"));
                    else
                        throw new Exception(Translator._("Für Feld '{0}' konnte keine Aktion erstellt werden!", importAction.FieldName));
                }

                // The byte array is null for everything except file-backed values.
                actionsAndData.Add(actionResult.Item1, actionResult.Item2);
            }

            return actionsAndData;
        }

        /// <summary>
        /// Chooses the ResX action by the field's data type. Date and decimal values are parsed
        /// with the file's culture, the file types read the whole file into memory, and the plain
        /// types pass the XML text through unchanged.
        /// </summary>
        private Tuple<ResXImportAction, byte[]> CreateValueAction(XmlImportValue importValue, ERPDialogField dialogField, CultureInfo culture, string fileDir)
        {
            ResXImportAction action = null;
            byte[] data = null;

            switch (dialogField.DataType)
            {
                case ERPDataType.DateTime:
                case ERPDataType.Date:
                case ERPDataType.Time:
                    DateTime dateVal;
                    // All three date types parse to a full DateTime under the same
                    // culture-dependent rules; text that does not parse throws.
                    if (!DateTime.TryParse(importValue.Value, culture, DateTimeStyles.None, out dateVal))
                        throw new Exception(Translator._("Konvertierung nicht möglich."));

                    action = new ResXImportAssignValueAction()
                    {
                        FieldName = importValue.FieldName,
                        Value = dateVal,
                    };
                    break;

                case ERPDataType.Decimal:
                    decimal decimalVal;

                    // NumberStyles.Any also allows currency symbols, exponents and group
                    // separators. For example, '1,5' under de-DE gives 1.5, while under the
                    // invariant culture the comma is read as a group separator and gives 15.
                    if (!decimal.TryParse(importValue.Value, NumberStyles.Any, culture, out decimalVal))
                        throw new Exception(Translator._("Konvertierung nicht möglich."));

                    action = new ResXImportAssignValueAction()
                    {
                        FieldName = importValue.FieldName,
                        Value = decimalVal,
                    };
                    break;

                case ERPDataType.Blob:
                case ERPDataType.DocumentDirectory:
                case ERPDataType.ExtendedReference:
                    // Paths are resolved the same way as in VerifyImportActions, with relative
                    // ones taken against the job's directory.
                    string filePath = Path.IsPathRooted(importValue.Value) ? importValue.Value : Path.GetFullPath(Path.Combine(fileDir, importValue.Value));
                    if (string.IsNullOrWhiteSpace(filePath))
                        throw new Exception(Translator._("Kann keine gültige Datei laden."));

                    // The file is read completely here, and the stream is disposed right after
                    // copying.
                    using (var fs = OpenFileStream(filePath))
                        using (var memStream = new MemoryStream())
                        {
                            fs.CopyTo(memStream);
                            data = memStream.ToArray();
                        }

                    // For example, 'scans\r1.pdf' gives DefaultFileName 'r1' and extension '.pdf'
                    // for a Blob field, whereas directory and extended-reference fields get
                    // 'scans\r1.pdf' as given.
                    var fileName = Path.GetFileNameWithoutExtension(filePath);
                    var fileExt = Path.GetExtension(filePath);

                    if (dialogField.DataType == ERPDataType.Blob)
                    {
                        action = new ResXImportAssignDocumentAction()
                        {
                            FieldName = importValue.FieldName,
                            DefaultFileNameExtension = fileExt,
                            DefaultFileName = fileName,
                        };
                    }
                    else if (dialogField.DataType == ERPDataType.DocumentDirectory || dialogField.DataType == ERPDataType.ExtendedReference)
                    {
                        action = new ResXImportAddDocumentToDirectoryAction()
                        {
                            FieldName = importValue.FieldName,
                            DefaultFileName = importValue.Value,
                        };
                    }
                    break;

                //default data type
                case ERPDataType.String:
                case ERPDataType.Integer:
                case ERPDataType.Boolean:
                case ERPDataType.Text:
                case ERPDataType.Money:
                case ERPDataType.Percent:
                case ERPDataType.Enumeration:
                case ERPDataType.Color:
                case ERPDataType.Guid:
                    // These types store the XML text as a string, without parsing it.
                    action = new ResXImportAssignValueAction()
                    {
                        FieldName = importValue.FieldName,
                        Value = importValue.Value,
                    };
                    break;

                default:
                    // Types not listed, such as Reference and SubDialog, cannot take a plain
                    // value.
                    throw new Exception(Translator._("Der Datentyp '{0}' wird nicht unterstützt.", Enum.GetName(typeof(ERPDataType), dialogField.DataType)));
            }

            return Tuple.Create(action, data);
        }
        /// <summary>
        /// Copies the expression and the overwrite flag into an expression action; no field type
        /// check is made and no data is attached.
        /// </summary>
        private Tuple<ResXImportAction, byte[]> CreateAssignAction(XmlImportAssign assignAction)
        {
            ResXImportAction action = new ResXImportAssignExpressionAction()
            {
                FieldName = assignAction.FieldName,
                Expression = assignAction.Expression,
                Overwrite = assignAction.Overwrite
            };

            return Tuple.Create(action, (byte[])null);
        }

        /// <summary>
        /// Builds a lookup expression of the form [KeyField]==value for a reference field,
        /// formatting the value by the storage type of the matching view column. Returns null when
        /// the field is not a reference or has no view info, which CreateActions then reports as a
        /// failure.
        /// </summary>
        private Tuple<ResXImportAction, byte[]> CreateRefAction(XmlImportReference refAction, ERPDialogField dialogField, CultureInfo culture)
        {
            if (dialogField?.ViewInfo != null && dialogField.DataType == ERPDataType.Reference)
            {
                var keyField = refAction.KeyField;

                //hack: if display field, use display fields keyField to find correct Reference Expression
                if (dialogField.Config.ContainsKey("DisplayField") && dialogField.Config["DisplayField"] == "Maske")
                    keyField = "D_" + keyField;

                // When the DisplayField setting is 'Maske', the column is looked up as 'D_' plus
                // the key field, yet the expression below still uses the plain key field name.
                var referenceField = dialogField.ViewInfo.ViewColumns.FirstOrDefault(x => x.FieldName == keyField);
                if (referenceField != null)
                {
                    string refValue;
                    if(ParseTypeForExpr(referenceField.StorageType, refAction.Value, out refValue, culture))
                    {
                        // For example, KeyField 'Nr' with value '42' gives [Nr]==42 for an integer
                        // column, and [Nr]=="42" for a string column.
                        var refExpr = "[" + refAction.KeyField + "]==" + refValue;

                        return Tuple.Create(
                            (ResXImportAction)new ResXImportAssignRefereceAction()
                            {
                                FieldName = refAction.FieldName,
                                Expression = refExpr,
                                AllowNullValue = refAction.AllowNullValue,
                            }, (byte[])null);
                    }
                    else
                    {
                        throw new Exception(Translator._("Referenzvariable '{0}' kann nicht zu ein Referenz-Ausdruck geparst werden, Ref '{1}' ungültig!", refAction.Value, refAction.KeyField));
                    }
                }
                else
                {
                    throw new Exception(Translator._("Referenzvariable '{0}' ist nicht zum setzen von Referenzen geeignet", keyField));
                }
            }

            return null;
        }
        /// <summary>
        /// Builds an external-reference action whose entities are converted recursively against the
        /// sub-dialog. Their file data goes into origData, the collection-wide dictionary, not into
        /// the returned tuple.
        /// </summary>
        private Tuple<ResXImportAction, byte[]> CreateExtRefAction(XmlImportExtReference refAction, ERPDialogField dialogField, int viewRef, string fileDir, CultureInfo culture, IDictionary<ResXImportAction, byte[]> origData)
        {
            var action = new ResXImportAssignExtReferenceAction() { FieldName = refAction.FieldName };
            if (dialogField == null || dialogField.DataType != ERPDataType.SubDialog)
                throw new Exception(Translator._("Das Feld ist kein gültiges Sub-Dialog-Komponente!"));

            var extViewRef = GetDialogRef(viewRef, refAction.FieldName);
            if (extViewRef == null)
                throw new Exception(Translator._("Kann nicht auf den dazugehörigen Sub-Dialog zugreifen!"));

            var entities = new List<ResXImportEntity>();
            // Nested entities get no RefId, unlike the top-level ones built in LoadXmlImportFile.
            foreach (var entity in refAction.Entities)
            {
                var resxEntity = new ResXImportEntity();
                resxEntity.CreateNewEntity = true;

                entities.Add(resxEntity);

                if (entity.Actions != null && entity.Actions.Any())
                {
                    foreach (var data in CreateActions(entity.Actions, extViewRef.Value, fileDir, culture, origData))
                    {
                        resxEntity.Actions.Add(data.Key);
                        origData.Add(data);
                    }
                }
            }

            action.Entities = entities.ToArray();
            return Tuple.Create((ResXImportAction)action, (byte[])null);
        }

        /// <summary>
        /// With a file lock set, opening is delegated to it; otherwise the file is opened
        /// read-only, sharing read access with others.
        /// </summary>
        private Stream OpenFileStream(string path)
        {
            if (_fileLock != null)
                return _fileLock.OpenFile(path);
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Formats value as an expression literal for the given storage type, and returns false
        /// when it cannot, leaving ret null. Parsing uses culture, or the current culture when none
        /// is given.
        /// </summary>
        public static bool ParseTypeForExpr(ERPStorageType type, string value, out string ret, IFormatProvider culture = null)
        {
            if (culture == null)
                culture = CultureInfo.CurrentCulture;

            ret = null;
            switch(type)
            {
                case ERPStorageType.None:
                    return false;

                case ERPStorageType.String:
                    // Quotes are added around the text as is, so abc becomes "abc".
                    ret = "\"" + value + "\"";
                    return true;
                case ERPStorageType.Integer:
                    int refValue;
                    if (!int.TryParse(value, NumberStyles.Integer, culture, out refValue))
                        return false;
                    ret = refValue.ToString();
                    return true;
                case ERPStorageType.DateTime:
                    DateTime dateValue;
                    if (!DateTime.TryParse(value, culture, DateTimeStyles.None, out dateValue))
                        return false;
                    // Dates become a CDate call with a year-month-day timestamp on a 24-hour
                    // clock.
                    ret = "CDate('" + dateValue.ToString("yyyy-MM-dd HH:mm:ss") + "')";
                    return true;
                case ERPStorageType.Decimal:
                    decimal decimalValue;
                    if (!decimal.TryParse(value, NumberStyles.Number, culture, out decimalValue))
                        return false;
                    // For example, '1,5' parsed with de-DE is written as 1.5.
                    ret = decimalValue.ToString(CultureInfo.InvariantCulture);
                    return true;
                case ERPStorageType.Boolean:
                    // Booleans always succeed here; the text is turned into true or false by
                    // UtilityFunctions.ToBool.
                    ret = Common.UtilityFunctions.ToBool(value) ? "true" : "false";
                    return true;
                case ERPStorageType.Blob:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Carries one verified file from the verification pass of LoadXmlImportEntities to its
        /// conversion pass.
        /// </summary>
        internal sealed class XmlImportJob
        {
            private string filePath;
            private string directory;
            private CultureInfo culture;
            private int dialogRef;
            /// <summary>
            /// Holds the deferred filter from LoadXmlImportEntities, not a copied list.
            /// </summary>
            private IEnumerable<XmlImportEntity> entities;

            public string GetFilePath()
            {
                return filePath;
            }

            public void SetFilePath(string value)
            {
                filePath = value;
            }

            public string GetDirectory()
            {
                return directory;
            }

            public void SetDirectory(string value)
            {
                directory = value;
            }

            public CultureInfo GetCulture()
            {
                return culture;
            }

            public void SetCulture(CultureInfo value)
            {
                culture = value;
            }

            public int GetDialogRef()
            {
                return dialogRef;
            }

            public void SetDialogRef(int value)
            {
                dialogRef = value;
            }

            public IEnumerable<XmlImportEntity> GetEntities()
            {
                return entities;
            }

            public void SetEntities(IEnumerable<XmlImportEntity> value)
            {
                entities = value;
            }
        }

        /// <summary>
        /// Caches keyed by dialog ref that live as long as the extractor; GetDialogField and
        /// GetDialogRef give a null entry its meaning.
        /// </summary>
        private Dictionary<int, ERPDialogConfig> _dialogConfigCache;
        private Dictionary<int, Dictionary<string, ERPDialogField>> _dialogFieldCache;
        private Dictionary<int, Dictionary<string, int?>> _dialogExtRefCache;

        /// <summary>
        /// Called by GetDialogConfig on each config cache miss.
        /// </summary>
        private Func<ERPConnection> _getConn;
        /// <summary>
        /// Searched by GetDialogRef for the action that names a sub-dialog.
        /// </summary>
        private IEnumerable<ERPViewAction> _importActions;
        /// <summary>
        /// Optional; when it is null, OpenFileStream uses a plain FileStream.
        /// </summary>
        private IFileLock _fileLock;
    }
}
