/*
 * Builds a PAC package that imports documents into a DMS. CreatePac loads the DMS meta field
 * definitions and opens a new package with a transaction. Each ImportFile call evaluates the
 * folder path, file name and metadata expressions, then creates the missing folders, metadata
 * fields, the file and optionally a version and an archive mark in that package. Field ids, folder
 * ids, database names, OCR candidates and import dates build up across calls in instance
 * dictionaries. SaveTo turns them into a JSON description file inside the package, commits the
 * transaction and writes the package to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.ERP.Util;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.DMSXImport;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using Microsoft.Win32;
using Newtonsoft.Json;

/// <summary>
/// Builds one package per instance: CreatePac must run before ImportFile or SaveTo, because
/// those use the package and transaction it creates.
/// </summary>
internal sealed class PacImporter : IDisposable
{
    /// <summary>
    /// Dummy progress sink passed to every package operation that takes one.
    /// </summary>
    private IProgressStatus progressStatus = Singleton<DummyProgressStatus, DummyProgressStatus>.Instance;
    private PACFile _pacFile;
    private PACTransaction _pacTransaction;
    /// <summary>
    /// Metadata key to package field id, so each key becomes exactly one package field, however
    /// many files use it.
    /// </summary>
    private Dictionary<string, string> _pacMetadata = new Dictionary<string, string>();
    /// <summary>
    /// Metadata key to generated database name; written into the description's
    /// MetaDataNameLookUpTable.
    /// </summary>
    private Dictionary<string, string> _pacMetaDatabaseNameLookUp = new Dictionary<string, string>();
    /// <summary>
    /// Package file ids of PDF files queued for OCR, listed in the description.
    /// </summary>
    private List<string> _ocrFiles = new List<string>();
    /// <summary>
    /// DMS meta fields by exact name, filled by CreatePac.
    /// </summary>
    private Dictionary<string, MetaField> _metadataTypes = new Dictionary<string, MetaField>();
    /// <summary>
    /// Package file id to the import dates supplied for that file.
    /// </summary>
    private Dictionary<string, FileImportDate> _importDates = new Dictionary<string, FileImportDate>();
    /// <summary>
    /// Cumulative built folder path to package folder id, so a folder shared by several files is
    /// created once.
    /// </summary>
    private Dictionary<string, string> _erpMetadata = new Dictionary<string, string>();
    private readonly ImportSettings _config;
    private readonly RulesSource _rulesConfig;
    /// <summary>
    /// Package field id of the first field whose key equals the rules source's users field key; set
    /// at most once.
    /// </summary>
    private string _rulesFieldId;
    /// <summary>
    /// Field group holding all generated fields, created lazily on the first new field.
    /// </summary>
    private string _pacFieldGroupId;
    private string _pacRootFolderIdBase = PacImportDescription.DataDirectory;
    /// <summary>
    /// Package id of the base data folder, created on the first ResolvePACFolderHierarchy call.
    /// </summary>
    private string _pacRootFolderId;

    public PacImporter(ImportSettings config, RulesSource rulesConfig = null)
    {
        _config = config;
        _rulesConfig = rulesConfig;
    }

    /// <summary>
    /// The description must be added before the commit so that it is part of the transaction.
    /// _pacTransaction and _pacFile are null until CreatePac runs.
    /// </summary>
    internal void SaveTo(string filename)
    {
        AddDescriptionFile();
        _pacTransaction.CommitTransaction();
        _pacFile.SaveTo(progressStatus, filename);
    }

    /// <summary>
    /// Maps the import settings into a PacImportDescription. When _config.Password() is non-empty,
    /// file versions are used, matching GetVersionNumber, which evaluates that same value as the
    /// version expression.
    /// </summary>
    private void AddDescriptionFile()
    {
        // Create a default description 
        PacImportDescription pacImportDescription = new PacImportDescription();
        pacImportDescription.AllowCreateFolder = _config.ReplaceExisting();
        pacImportDescription.ConflictAction = _config.Culture();
        if (string.IsNullOrEmpty(_config.Password()))
        {
            pacImportDescription.VersionMode = VersionMode.DefaultServerIncrement;
        }
        else
        {
            pacImportDescription.VersionMode = VersionMode.UseFileVersions;
        }
        foreach (var mdp in _pacMetaDatabaseNameLookUp)
        {
            pacImportDescription.MetaDataNameLookUpTable.Add(mdp.Key, mdp.Value);
        }

        pacImportDescription.OCRFiles.AddRange(_ocrFiles);

        // Rules data is written only when a rules source was given and some imported metadata key
        // matched its users field key.
        if (_rulesConfig != null && !string.IsNullOrEmpty(_rulesFieldId))
        {
            pacImportDescription.RulesSourceName = _rulesConfig.GetName();
            pacImportDescription.RulesSourceDisplayName = _rulesConfig.GetDisplayName();
            pacImportDescription.RulesFieldId = _rulesFieldId;
        }

        foreach (var kv in _importDates)
            pacImportDescription.FileImportDates.Add(kv.Key, kv.Value);

        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(pacImportDescription));
        
        using (var stream = new MemoryStream())
        {
            // After Write the stream position is at the end, so without the Seek below, CreateFile
            // would read no content.
            stream.Write(bytes, 0, bytes.Length);

            //yes - it needs to be seeked to beginning
            stream.Seek(0, SeekOrigin.Begin);

            // The description goes into the DMS root folder under PacImportDescription.FileName.
            _pacFile.CreateFile(progressStatus, Resources.DMSRootFolderId, PacImportDescription.FileName, stream);
        }
    }

    /// <summary>
    /// Fügt der PAC-Datei ein Dokument hinzu.
    /// </summary>
    /// <returns>false falls ein Fehler aufgetreten ist.</returns>
    internal bool ImportFile(
        bool isUriMode,
        string parameter,
        Stream dmsFileData,
        EvaluationVars evaluationVars,
        IList<TextSanitizer> metadataMappingDefaults,
        FileImportDates fileImportDates,
        out string filename,
        out string error)
    {
        // Early returns therefore leave filename null. The return after an empty folder id leaves
        // error empty as well.
        filename = null;
        error = string.Empty;
        try
        {
            string importParameter = parameter;
            // In URI mode with a non-empty _config.Host(), the file name comes from evaluating
            // that expression instead of parameter.
            if (isUriMode && !string.IsNullOrEmpty(_config.Host()))
            {
                try
                {
                    importParameter = ExpressionProcessing.Process(_config.Host(), evaluationVars);
                }
                catch (ExpressionException x)
                {
                    Logging.WriteException(x);
                    error = tr._("DMSImport.PacFileService.BuildFileUri-ExpressionProcessingError", x.Message);
                    return false;
                }
            }

            // Get folder
            string erpFolderPath;
            try
            {
                // When _config.SkipErrors() is true, the names in the "ImportedSubfolders"
                // variable are appended in order; for example, "Docs" with ["A","B"] becomes
                // "Docs\A\B" on Windows.
                erpFolderPath = ExpressionProcessing.Process(_config.Database(), evaluationVars);
                if (_config.SkipErrors())
                {
                    // Add subfolder path entries (the name DmsFileUploader reads too)
                    evaluationVars.TryGetValue("ImportedSubfolders", out object subFolderList);
                    var folderArguments = subFolderList as string[];
                    if (folderArguments != null)
                    {
                        foreach (var subDir in folderArguments)
                        {
                            erpFolderPath = Path.Combine(erpFolderPath, subDir);
                        }
                    }
                }

                // Trailing separators are trimmed because Path.GetFileName on a path ending in a
                // separator returns an empty string, which AddFolderFields would then use as the
                // folder name.
                erpFolderPath = ImportExtensions.TrimTrailingSeparators(erpFolderPath);
            }
            catch (ExpressionException x)
            {
                Logging.WriteException(x);
                error = tr._("DMSImport.PacFileService.FolderPath-ExpressionProcessingError", x.Message);
                return false;
            }

            // Default-Metadaten, die im ERP-Mapping angegeben worden sind, auflösen:
            Dictionary<string, string> processedMetadataDefaults = null;
            if (metadataMappingDefaults != null)
            {
                // ToDictionary throws on a duplicate primary text; the outer catch turns that into
                // error and a false return.
                processedMetadataDefaults = metadataMappingDefaults.ToDictionary(m => m.GetPrimaryText(), m => m.GetSecondaryText());
            }
            else
            {
                processedMetadataDefaults = new Dictionary<string, string>();
            }

            // Root-Ordner zum Import ermitteln:
            string folderMetadataDefaultPath = GetPACRootFolderId(erpFolderPath);
            FolderInfo folderInfo = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetFolderInfo(folderMetadataDefaultPath);

            // Standard-Metadaten in die Liste der Metadaten einfügen, die nicht schon im ERP-Mapping gesetzt worden sind:
            try
            {
                // Mapping values take precedence, because AddDefaultMetadata only adds missing
                // keys. Afterwards every value, defaults included, is evaluated as an expression.
                AddDefaultMetadata(processedMetadataDefaults, folderInfo, importParameter);
                ResolveMetadataValues(processedMetadataDefaults, evaluationVars);
            }
            catch (Exception x)
            {
                Logging.WriteException(x);
                error = tr._("DMSImport.PacFileService.AddFile.DefaultMetadataError", x.Unwrap().Message);
                return false;
            }

            PacFieldData[] fields = CreateFieldsAndPacFieldData(processedMetadataDefaults);

            if (fields == null)
                return false;

            string pacFolderId;
            try
            {
                pacFolderId = ResolvePACFolderHierarchy(erpFolderPath);
                if (string.IsNullOrEmpty(pacFolderId))
                    return false;
            }
            catch (Exception x)
            {
                Logging.WriteException(x);
                error = tr._("DMSImport.PacFileService.ResolvePACFolderHierarchy.Error", erpFolderPath, x.Unwrap().Message);
                return false;
            }

            PacFolderInfo pacFolderInfo = null;
            try
            {
                pacFolderInfo = _pacFile.GetFolder(pacFolderId);
            }
            catch (Exception x)
            {
                Logging.WriteException(x);
                error = tr._("DMSImport.PacFileService.GetFolderInfo.Error", erpFolderPath, x.Unwrap().Message);
                return false;
            }

            string newFileName;
            // Either keeps the name, picks a free one, or throws; a throw ends in the outer catch.
            ResolveConflictResolution(pacFolderId, erpFolderPath, importParameter, out newFileName);
            importParameter = newFileName;

            // The folder gets every field the file uses, before the file is created.
            AddFolderFields(pacFolderInfo, fields, erpFolderPath);

            DateTime archiveDate = DateTime.MinValue;
            CKVersion autoVersion = CKVersion.Zero;
            string pacFileName = string.Empty;

            // Each of the two switches is on when either the setting or the DMS folder requests
            // it; a null folderInfo leaves only the setting.
            bool autoOCR = _config.IncludeArchived() || (folderInfo != null && folderInfo.AutomaticOCR);
            bool autoVersioning = _config.AllowOverwrite() || (folderInfo != null && folderInfo.CreateVersionCreate);

            // If we will auto-version the file, or if we perform OCR, then we need the final destination filename ready now.
            pacFileName = BuildPacFileName(new[] { erpFolderPath, importParameter });

            if (autoVersioning)
            {
                // The version is evaluated before the file is created, so a failing version
                // expression aborts before the file itself is added.
                autoVersion = GetVersionNumber(evaluationVars);

                if (_config.UseSecureConnection())
                {
                    if (_config.Connection() == null)
                    {
                        error = tr._("DMSImport.PacFileService.ArchiveDate-SourceIsNullError", pacFileName);
                        return false;
                    }

                    // The archive end date comes from the configured connection; a null connection
                    // fails the call with a file-specific error.
                    archiveDate = _config.Connection().ComputeEndDate(evaluationVars);
                }
            }

            // fileId receives the package file id returned by CreateFile.
            AddFileCommon(pacFolderId, erpFolderPath, importParameter, dmsFileData, fields, out string fileId);

            if (autoVersioning)
            {
                AddVersion(fileId, pacFileName, autoVersion, fields);
                if (_config.UseSecureConnection())
                    MarkAsArchived(fileId, pacFileName, archiveDate);
            }

            // Only names ending in .pdf, compared ignoring case under the current culture, are
            // queued for OCR.
            if (autoOCR && pacFileName.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                _ocrFiles.Add(fileId);
            }

            if (fileImportDates != null)
            {
                // A repeated file id overwrites its earlier dates; the dates reach the package
                // only at SaveTo.
                _importDates[fileId] = new FileImportDate()
                {
                    Created = fileImportDates.Created,
                    CreatedBy = fileImportDates.CreatedBy,
                    Modified = fileImportDates.Modified,
                    ModifiedBy = fileImportDates.ModifiedBy
                };
            }

            filename = fileId;
        }
        catch (Exception x)
        {
            // Nothing created earlier in this call is removed from the package when a later step
            // fails.
            Logging.WriteException(x);
            error = x.Message;
            return false;
        }

        return true;
    }

    internal void CreatePac()
    {
        // Must run only once per instance: a second call would add the same meta field names
        // again, and Dictionary.Add throws on duplicates.
        InitMetaFields();
        _pacFile = PACFile.NewPac(progressStatus, null, false);
        _pacFile.Project = "DMSImport";
        // With AutoSave off, the package reaches disk only through SaveTo.
        _pacFile.AutoSave = false;
        _pacTransaction = new PACTransaction(_pacFile);
    }

    private void InitMetaFields()
    {
        foreach (MetaField mf in Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetMetaFields())
        {
            _metadataTypes.Add(mf.Name, mf);
        }
    }

    private PacFieldData[] CreateFieldsAndPacFieldData(Dictionary<string, string> metadataValues)
    {
        // Returns one PacFieldData per entry, in dictionary order; an empty dictionary gives an
        // empty array. The first new key gets database name DMSImport0, the next DMSImport1,
        // because the count is read before the key is added.
        List<PacFieldData> pacFields = new List<PacFieldData>(metadataValues.Count);
        foreach (var entry in metadataValues)
        {
            string fieldId;
            if (!_pacMetadata.ContainsKey(entry.Key))
            {
                if (string.IsNullOrEmpty(_pacFieldGroupId))
                {
                    _pacFieldGroupId = _pacFile.CreateFieldGroup("00000000-0000-4000-a000-000000000001", "Meta fields");
                }

                if (!_metadataTypes.TryGetValue(entry.Key, out var metaField))
                {
                    // The fallback lookup ignores case. If it fails too, the field becomes a
                    // Lookup field with an empty config.
                    var pacEssentialField = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetMetaFields().FirstOrDefault(md =>
                        md.Name.ToLower() == entry.Key.ToLower());

                    metaField = new MetaField
                    {
                        Type = pacEssentialField != null ? pacEssentialField.Type : MetaField.Lookup,
                        Config = pacEssentialField != null ? pacEssentialField.Config : string.Empty,
                    };
                }

                string metaDatabaseName = "DMSImport" + _pacMetaDatabaseNameLookUp.Count;

                fieldId = _pacFile.CreateField(_pacFieldGroupId, metaDatabaseName, metaField.Type, metaField.Config);

                _pacMetaDatabaseNameLookUp.Add(entry.Key, metaDatabaseName);
                _pacMetadata.Add(entry.Key, fieldId);

                if (_rulesConfig != null && string.IsNullOrEmpty(_rulesFieldId) && entry.Key == _rulesConfig.GetUsersFieldKey())
                {
                    _rulesFieldId = fieldId;
                }
            }
            else
            {
                fieldId = _pacMetadata[entry.Key];
            }

            // Control characters are stripped from each value before it is stored.
            pacFields.Add(new PacFieldData()
            {
                Data = TextSanitizer.RemoveControlCharacters(entry.Value),
                FieldId = fieldId
            });

        }
        return pacFields.ToArray();
    }

    /// <summary>
    /// Returns the DMS root folder's id when no ancestor resolves. For example, "/a/b/c" tries "/a/b/c",
    /// then "/a/b", then "/a"; a single-segment path has no parent, so resolution stops there.
    /// </summary>
    private static string GetPACRootFolderId(string folderMetadataDefaultPath)
    {
        string folderPath = null;
        while (folderPath == null)
        {
            // ResolveFolderId returns null while the path is unknown; each miss climbs one level
            // through GetParentFolder.
            folderPath = Singleton<DmsSessionManager, DmsSessionManager>.Instance.ResolveFolderId(false, folderMetadataDefaultPath, false);

            if (folderPath == null)
            {
                folderMetadataDefaultPath = GetParentFolder(folderMetadataDefaultPath);
                if (string.IsNullOrEmpty(folderMetadataDefaultPath))
                    return Resources.DMSRootFolderId;
            }
        }

        return folderPath;
    }

    internal string ResolvePACFolderHierarchy(string erpPath)
    {
        // Splits the path from its last segment backwards; for example, "a\b\c" yields c, b, a,
        // which is then reversed. Empty names, as at a root, are skipped, and GetDirectoryName
        // returning null at the root ends the loop.
        List<string> components = new List<string>();
        while (!String.IsNullOrEmpty(erpPath))
        {
            String component = Path.GetFileName(erpPath);

            if (!String.IsNullOrEmpty(component))
                components.Add(component);

            erpPath = Path.GetDirectoryName(erpPath);
        }

        components.Reverse();

        string curPath = _pacRootFolderIdBase;
        if (String.IsNullOrEmpty(_pacRootFolderId))
        {
            _pacRootFolderId = _pacFile.CreateFolder(Resources.DMSRootFolderId, curPath);
        }

        string result = _pacRootFolderId;
        foreach (String component in components)
        {
            // Cache keys are cumulative paths such as base/a and base/a/b. The default comparer is
            // case-sensitive, so "A" and "a" produce separate folders.
            curPath = BuildPacFileName(new[] { curPath, component });

            if (!_erpMetadata.ContainsKey(curPath))
            {
                result = _pacFile.CreateFolder(result, component);
                _erpMetadata.Add(curPath, result);
            }
            else
            {
                result = _erpMetadata[curPath];
            }
        }

        return result;
    }

    private void ResolveConflictResolution(string pacFolderId, string erpFolderPath, string filename, out string newFilename)
    {
        newFilename = filename;

        // Existing file names are compared ignoring case. On a clash, the value "renameicon" from
        // _config.Culture() picks the next free name among them; any other value throws.
        IEnumerable<PacFSEntry> entries = _pacFile.GetEntries(pacFolderId, PacFSEntryType.File);

        if (entries.Any(fsentry => fsentry.Name.ToLower() == filename.ToLower()))
        {
            string conflictType = _config.Culture();
            if (conflictType == "renameicon")
            {
                newFilename = FileNaming.NextFreeName(filename, entries.Select(fse => fse.Name).ToArray());
            }
            else
            {
                throw new Exception(tr._("DMSImport.PacFileService.ResolvePACFolderHierarchy.FileExists", filename, erpFolderPath));
            }
        }
        else
        {
            newFilename = filename;
        }
    }

    private void AddFolderFields(PacFolderInfo pacFolderInfo, PacFieldData[] fields, string erpPath)
    {
        // Lazy query over pacFolderInfo.Fields. It is enumerated by Count and by the foreach, both
        // before Fields is reassigned below; enumerating it afterwards would find no new fields.
        // Existing folder fields are kept, and new ones are added as Modifyable.
        var availableFields =
            fields
                .Where(fieldData => !pacFolderInfo.Fields.Any(existingField => fieldData.FieldId == existingField.FieldId))
                .Select(fieldData => fieldData.FieldId);

        if (availableFields.Count() > 0)
        {
            var folderFields = new List<PacFolderField>();

            if (pacFolderInfo.Fields.Length > 0)
            {
                folderFields.AddRange(pacFolderInfo.Fields);
            }

            foreach (var fieldId in availableFields)
            {
                folderFields.Add(new PacFolderField()
                {
                    FieldId = fieldId,
                    Flags = PacFieldFlags.Modifyable
                });
            }

            pacFolderInfo.Fields = folderFields.ToArray();
            
            try
            {
                _pacFile.ModifyFolder(pacFolderInfo.Id, Path.GetFileName(erpPath), pacFolderInfo.Fields);
            }
            catch (Exception x)
            {
                throw new Exception(tr._("DMSImport.PacFileService.FolderModificationError", erpPath, x.Message));
            }
        }
    }

    //fileid
    private string AddFileCommon(
            string folderid,
            string erpPath,
            string filename,
            Stream vaultFileData,
            PacFieldData[] fieldData,
            out string pacFileName)
    {
        // Throws when an entry of type Folder in the target folder has the same name, ignoring
        // case. Otherwise it creates the file, attaches the field data when there is any, and
        // returns the new file id, which is also given through the out parameter.
        pacFileName = null;

        // Existenz des Files im Startordner validieren
        if (_pacFile.GetEntries(folderid, PacFSEntryType.Folder).Any(e => e.Name.ToLower() == filename.ToLower()))
        {
            throw new Exception(tr._("DMSImport.PacFileService.FileExists", filename, erpPath));
        }

        pacFileName = _pacFile.CreateFile(progressStatus, folderid, filename, vaultFileData);

        if (fieldData != null && fieldData.Length > 0)
        {
            _pacFile.ModifyFile(pacFileName, filename, fieldData);
        }

        return pacFileName;
    }

    private void AddVersion(string fileId, string fileName, CKVersion versionNumber, PacFieldData[] fieldData)
    {

        try
        {
            // Zero, which GetVersionNumber returns when _config.Password() is empty, becomes
            // version 1.0.0.0.
            if (versionNumber == CKVersion.Zero)
                versionNumber = new CKVersion(1, 0, 0, 0);

            _pacFile.CreateVersion(fileId, versionNumber.ToString(), fieldData.ToArray());
        }
        catch (Exception x)
        {
            throw new Exception(tr._("DMSImport.PacFileService.VersionCreationError", fileName, x.Message));
        }
    }

    private void MarkAsArchived(string fileId, string fileName, DateTime archiveDate)
    {
        try
        {
            // Failures are rethrown with the file name and the original message.
            _pacFile.ArchiveFile(fileId, archiveDate);
        }
        catch (Exception x)
        {
            throw new Exception(tr._("DMSImport.PacFileService.ArchiveCreationError", fileName, x.Message));
        }
    }

    private static void AddDefaultMetadata(IDictionary<string, string> fieldValues, FolderInfo folderInfo, string erpPath)
    {
        // With no folder info, no defaults are added. Each default's field id is mapped back to a
        // name through GetEntryIdsByName. Ids without a name, and names already present, are
        // skipped. ImportFile passes the import file name as erpPath.
        if (folderInfo != null)
        {
            FieldData[] folderDefaults = DMSConnection.GetDefaultMetadata(folderInfo, erpPath, null);

            if ((folderDefaults != null) && (folderDefaults.Length > 0))
            {
                foreach (FieldData fd in folderDefaults)
                {
                    // Es muss auf jeden Fall auch auf das Vorhandensein eines Namens geprüft werden.
                    if (Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetEntryIdsByName().Any(kv => kv.Value == fd.FieldId))
                    {
                        string fieldName = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetEntryIdsByName().
                                                    FirstOrDefault(kv => kv.Value == fd.FieldId).Key;
                        if (!string.IsNullOrEmpty(fieldName) && !fieldValues.ContainsKey(fieldName))
                        {
                            fieldValues.Add(fieldName, fd.Data);
                        }
                    }
                }
            }
        }
    }

    private static string GetParentFolder(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        // Both separator kinds split the path and empty parts are dropped, so "a/b/c" becomes
        // "\a\b" on Windows; the result always starts with a separator. A single segment such as
        // "/a" gives null.
        string[] parts = path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 1)
        {
            parts = parts.Take(parts.Count() - 1).ToArray();
            return Path.DirectorySeparatorChar + string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        return null;
    }

    private static void ResolveMetadataValues(Dictionary<string, string> dictionary, EvaluationVars vars)
    {
        // The keys are copied first because assigning a value while enumerating Keys would
        // invalidate the enumerator. An evaluation error propagates to ImportFile's catch.
        foreach (string key in new List<string>(dictionary.Keys))
        {
            string transformedValue = ExpressionProcessing.Process(dictionary[key], vars);
            dictionary[key] = transformedValue;
        }
    }

    private static string BuildPacFileName(string[] parts)
    {
        // Used both for file paths and for the folder cache keys in ResolvePACFolderHierarchy.
        return ImportExtensions.TrimTrailingSeparators(UtilityFunctions.PathJoin(parts));
    }

    private CKVersion GetVersionNumber(EvaluationVars vars)
    {
        if (string.IsNullOrEmpty(_config.Password()))
            return CKVersion.Zero;

        string defaultVersion = _config.Password();
        // Only the expression evaluation is wrapped; constructing the CKVersion from the result
        // happens outside the try.
        try
        {
            defaultVersion = ExpressionProcessing.Process(defaultVersion, vars);
        }
        catch (Exception x)
        {
            throw new Exception(tr._("DMSImport.PacFileService.VersionSourceIsNullError", x.Message));
        }
        return new CKVersion(defaultVersion);
    }

    #region IDisposable Members

    public void Dispose()
    {
        // Nulling the package makes a repeated Dispose do nothing; the instance cannot be used to
        // import or save afterwards.
        if (_pacFile != null)
        {
            _pacFile.Dispose();
            _pacFile = null;
        }
    }

    #endregion
}
