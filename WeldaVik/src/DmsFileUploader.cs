/*
 * Uploads one local file into a document management server folder. ImportFile works out the target
 * file name and folder from settings and evaluation variables, and turns the configured metadata
 * into field data. It then resolves the server folder and either creates the file or replaces an
 * existing one. After that it may add a new version and archive the file. Initialize must succeed
 * first, because ImportFile reads the loaded settings without a null check. FindExistingFile
 * stores the folder's credentials in a field that every later permission check reads, so it must
 * run before the create, version and archive steps. One entry lock is shared by reference across
 * these steps and is released only in ImportFile's finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.Connection.REST;
using MelnoTec.ERP.Util;

internal sealed class DmsFileUploader
{
    /// <summary>
    /// Set by Initialize; stays null if loading fails, and ImportFile then cannot be used.
    /// </summary>
    private CacheSettings settings;
    /// <summary>
    /// Filled by FindExistingFile from the folder listing and kept across later ImportFile calls on
    /// the same instance until the next listing replaces it.
    /// </summary>
    private Credential[] credentials;
    /// <summary>
    /// Overwritten at the start of every ImportFile call; "renamed" mode may replace it again with
    /// a unique name.
    /// </summary>
    private string targetFileName;
    private string targetFolder;

    public DmsFileUploader() { }

    private string GetTargetFileName() { return this.targetFileName; }
    private void SetTargetFileName(string value) { this.targetFileName = value; }

    /// <summary>
    /// Used only in log messages; joins folder and file name, then strips trailing separators, so
    /// an empty file name does not leave the path ending in a separator.
    /// </summary>
    private string GetTargetPath() { return ImportExtensions.TrimTrailingSeparators(MelnoTec.Common.UtilityFunctions.PathJoin(new string[] { this.GetTargetFolder(), this.GetTargetFileName() })); }

    private string GetTargetFolder() { return this.targetFolder; }
    private void SetTargetFolder(string value) { this.targetFolder = value; }

    /// <summary>
    /// Treats credentials as bit flags and succeeds if any single entry shares at least one bit
    /// with the required value. With no listing read yet (null), every check fails.
    /// </summary>
    private bool HasCredential(Credential required) { return (this.credentials != null) && (this.credentials.Any((credential) => { return (credential & required) != 0; })); }

    public bool Initialize(MelnoTec.Common.IConfig config, EvaluationVars vars) 
    {
        // A null result means the configuration could not be loaded, and the caller gets false.
        this.settings = CacheSettings.Load(config, vars);
        if (this.settings == null)
            return false;
        return true;
    }

    public bool ImportFile(string sourcePath, EvaluationVars vars, IEnumerable<TextSanitizer> metadataEntries, IFileLock fileLockProvider)
    {
        // An empty directory setting falls back to the source file's own name, so "C:\in\a.pdf"
        // becomes "a.pdf" before variables are expanded.
        this.SetTargetFileName(String.IsNullOrEmpty(this.settings.GetDirectory()) ? System.IO.Path.GetFileName(sourcePath) : this.settings.GetDirectory());

        // Process file name variables
        try
        {
            this.SetTargetFileName(ExpressionProcessing.Process(this.GetTargetFileName(), vars));
        }
        catch (ExpressionException ex)
        {
            Logging.WriteError("Error processing file name: ", ex);
            return false;
        }

        // Process target folder path variables
        this.SetTargetFolder(this.settings.GetName());
        // Expression errors in the folder template fail the import before anything is sent to the
        // server.
        try
        {
            this.SetTargetFolder(ExpressionProcessing.Process(this.GetTargetFolder(), vars));
            if (this.settings.IsReadOnly())
            {
                // Subfolders are appended in array order, one level per element, and only for
                // read-only settings. PacImporter reads the list under the same name; the file
                // source writes its own under a hidden name, so without it there are none.
                vars.TryGetValue("ImportedSubfolders", out object subFolderList);
                string[] subFolders = subFolderList as string[];
                if (subFolders != null)
                {
                    foreach (string subFolder in subFolders)
                        this.SetTargetFolder(System.IO.Path.Combine(this.GetTargetFolder(), subFolder));
                }
            }
        }
        catch (ExpressionException ex)
        {
            Logging.WriteError("Error processing target folder path: ", ex);
            return false;
        }

        // Process metadata variables
        Dictionary<string, string> metadataSettings = null;

        if (metadataEntries != null)
        {
            metadataSettings = new Dictionary<string, string>();
            // Primary text becomes the field name and secondary text its value; two entries with
            // the same primary text make Dictionary.Add throw, and this loop is not inside any
            // try.
            foreach (var setting in metadataEntries)
                metadataSettings.Add(setting.GetPrimaryText(), setting.GetSecondaryText());
        }
        else
        {
            // An empty dictionary still lets the import continue, because CreateFieldData then
            // returns an empty array rather than null.
            metadataSettings = new Dictionary<string, string>();
        }
        
        try
        {
            // Any exception while processing the values is logged and stops the import.
            TemplateHelpers.ProcessDictionaryValues(metadataSettings, vars);
        }
        catch (Exception ex)
        {
            Logging.WriteError("Error processing key value settings: ", ex);
            return false;
        }
        
        // Null only when a metadata name is not known to the server, which has already been
        // logged.
        FieldData[] fieldData = this.CreateFieldData(metadataSettings);
        if (fieldData == null)
            return false;

        // Get milestone folder path in server
        string milestoneFolderPath;
        
        try
        {
            // The third argument is passed as true here; an empty path result counts as failure
            // with nothing further logged at this point.
            milestoneFolderPath = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.ResolveFolderId(this.settings.IsTemporary(), this.GetTargetFolder(), true);
            if (String.IsNullOrEmpty(milestoneFolderPath))
                return false;
        }
        catch (Exception ex)
        {
            Logging.WriteError("Error creating target folders: ", ex);
            return false;
        }

        FolderInfo milestoneFolderInfo;

        try
        {
            milestoneFolderInfo = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetFolderInfo(milestoneFolderPath);
        }
        catch (Exception ex)
        {
            Logging.WriteError("Error retrieving folder information for " + this.GetTargetFolder() + ": ", ex);
            return false;
        }

        // Determine whether file is to be imported as new version
        bool isVersioned = this.settings.IsCacheEnabled() || milestoneFolderInfo.CreateVersionCreate;

        // Find existing file version
        FieldData[] existingFileFields = null;
        // Whichever helper first acquires a lock stores it here. Out and ref parameters alias this
        // variable, so a lock taken just before a helper throws is still disposed in the finally
        // block.
        EntryLock fileLock = null;
        FileDataInfo existingFileInfo = null;

        string existingFileId;

        try
        {
            // In the shown code FindExistingFile returns only true or false, never null, so every
            // successful lookup enters the true branch below.
            bool? existingFileFound = this.FindExistingFile(milestoneFolderPath, this.GetTargetFileName(), this.settings.GetPageKind(), out existingFileId, out string processedFileName);
            if (existingFileFound == false)
                return false;

            if (existingFileFound == true)
            {
                // Same name unless the mode is "renamed" and the name was taken, in which case a
                // unique name is used from here on.
                this.SetTargetFileName(processedFileName);

                // If a (latest) version of the file already exists, we need to read its metadata. We do this
                // before archiving/versioning, in case we need to extract some metadata from it
                if (this.PrepareMetadata(milestoneFolderInfo, fieldData, this.GetTargetFileName(), existingFileId, isVersioned, out existingFileFields, out existingFileInfo, out fileLock) == false)
                {
                    return false;
                }

                // A null id means no match or a mode other than "enabled". With an unrecognised
                // mode and a name that is taken, ImportNewFile sees the clash and fails.
                if (existingFileId == null)
                {
                    // File doesn't exist - create as Milestone Folder entry
                    if (this.ImportNewFile(milestoneFolderPath, this.GetTargetFileName(), sourcePath, existingFileFields, fileLockProvider, out existingFileId, out existingFileInfo, out fileLock) == false)
                        return false;
                }
                else
                {
                    // File exists - update existing file entry
                    if (this.UpdateExistingFile(existingFileInfo, sourcePath, existingFileFields, fileLockProvider) == false)
                        return false;
                }
            }

            // Import as new version and archive older versions
            if (!string.IsNullOrEmpty(existingFileId))
            {
                // Runs for newly created and for updated files alike. A new file therefore gets a
                // version right after creation when versioning is on through the cache setting or
                // the folder's flag.
                if (isVersioned)
                {
                    // With no label, CKVersion.Zero tells ImportAsNewVersion to derive the number
                    // from the file's MaxVersion; otherwise the label is parsed with the
                    // variables.
                    CKVersion version = string.IsNullOrEmpty(this.settings.GetLabel()) ? CKVersion.Zero : TemplateHelpers.ParseVersion(this.settings.GetLabel(), vars);
                    if (this.ImportAsNewVersion(existingFileInfo, version, existingFileFields, ref fileLock) == false)
                        return false;

                    // Archiving needs the same id and reuses the lock already held.
                    if (this.settings.UsesSection() == true)
                    {
                        if (this.ArchiveExistingVersion(existingFileInfo.Id, this.settings.GetPageLimits(), vars, ref fileLock) == false)
                            return false;
                    }
                }
            }
        }
        catch (FileLockedException)
        {
            // Allow the caller to handle this logging + queue add stuff
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure in the lookup, create, update, version or archive steps, including
            // from PrepareMetadata's unguarded lock and file calls, ends here as false.
            Logging.WriteException(ex);
            return false;
        }
        finally
        {
            if(fileLock != null)
            {
                // Runs on success, on failure and when FileLockedException propagates, so no lock
                // outlives the call.
                fileLock.Dispose();
                fileLock = null;
            }
        }

        return true;
    }

    // input is either file id (new version) or folder path (new file), one of these must be filled
    private bool PrepareMetadata(FolderInfo milestoneFolderInfo, FieldData[] importFields, string targetFileName, string fileId, bool isVersioned, out FieldData[] fields, out FileDataInfo fileInfo, out EntryLock ret)
    {
        // Out parameters must be assigned before any early return.
        fields = null;
        fileInfo = null;
        ret = null;

        FieldData[] defaultMetadata = null;
        
        // With no existing file, defaults come from the folder and file name; with an id, the file
        // is locked first and its current metadata is used.
        if (fileId == null)
        {
            // try to detect/create a new version of an existing file, or import as new file
            try
            {
                defaultMetadata = DMSConnection.GetDefaultMetadata(milestoneFolderInfo, targetFileName, null);
            }
            catch (Exception ex)
            {
                Logging.WriteError("Error retrieving default metadata for existing version check: ", ex);
                
                return false;
            }
        }
        else
        {
            // Acquire a lock on the file
            ret = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().AcquireLock(new string[] { fileId }, false, false);

            // Retrieve file info
            fileInfo = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().GetFile(fileId);

            // Get metadata from current file version
            defaultMetadata = fileInfo.FieldData;
        }

        // If we found fields from a current file version, use unfilled ones to the metadata we're importing
        if ((defaultMetadata != null) && (defaultMetadata.Length > 0))
        {
            List<FieldData> mergedMetadata = new List<FieldData>(importFields);

            // Imported values win: import {A=1} merged with existing {A=0, B=2} gives {A=1, B=2}.
            foreach(FieldData fieldData in defaultMetadata)
            {
                // If the field defined in the imported data didn't exist in the existing file version, add it in
                if(mergedMetadata.Any( fd => fd.FieldId == fieldData.FieldId ) == false)
                    mergedMetadata.Add(fieldData);
            }

            importFields = mergedMetadata.ToArray();
        }

        // Lazy query. It is enumerated twice below, both times before Fields is reassigned;
        // evaluating it after that would find no unknown fields.
        IEnumerable<string> unknownMetaDataFields = importFields.Where( fd => milestoneFolderInfo.Fields.Any( field => field.FieldId == fd.FieldId) == false ).Select( fd => fd.FieldId );

        // Add unknown metadata to milestone folder
        if(unknownMetaDataFields.Count() > 0)
        {
            List<FolderField> fieldsToImport = new List<FolderField>();

            if (milestoneFolderInfo.Fields.Length > 0)
            {
                // Existing field definitions are kept in order so new ones are appended after
                // them.
                fieldsToImport.AddRange(milestoneFolderInfo.Fields);
            }

            foreach (string fieldId in unknownMetaDataFields)
            {
                FolderField field = new FolderField();

                field.FieldId = fieldId;
                // New fields are added as read-only, so the mandatory check below never requires
                // them.
                field.Flags = FieldFlags.ReadOnly;
                // Positions continue from the current count: a folder with 3 fields gets unknown
                // fields at positions 3 and 4.
                field.Position = fieldsToImport.Count;
                
                fieldsToImport.Add(field);
            }

            milestoneFolderInfo.Fields = fieldsToImport.ToArray();
            // Saves the extended field list to the server before the file is written, so the
            // folder accepts the new field ids.
            MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.SaveFolderInfo(milestoneFolderInfo);
        }

        // A new array, but it holds the same FieldData objects; later steps stamp file id and
        // version onto these shared instances.
        fields = importFields.ToArray();

        // Check that mandatory fields have been specified
        if (isVersioned)
        {
            // Every field without the read-only flag counts as mandatory and needs non-empty data,
            // but only when versioning.
            IEnumerable<FolderField> mandatoryFields = milestoneFolderInfo.Fields.Where( folderField => folderField.Flags.HasFlag(FieldFlags.ReadOnly) == false );

            foreach(var field in mandatoryFields)
            {
                FieldData fieldData = importFields.Where( fd => fd.FieldId == field.FieldId).FirstOrDefault();

                if ((fieldData == null) || (String.IsNullOrEmpty(fieldData.Data) == true))
                {
                    // Falls back to the generic message when no name maps to this id.
                    string fieldName = GetNameFromFieldID( field.FieldId );

                    if (!string.IsNullOrEmpty(fieldName)) 
                    {
                        Logging.WriteError("Mandatory field '{0}' was not specified. Unable to import {1}.", fieldName, this.GetTargetFolder() );
                    } 
                    else 
                    {
                        Logging.WriteError("Mandatory field was not specified. Unable to import {0}.", this.GetTargetFolder() );
                    }

                    return false;
                }
            }
        }

        return true;
    }

    private string GetNameFromFieldID( string fieldId )
    {
        string fid = fieldId;
        // Reverse lookup over the name-to-id map; with no match, FirstOrDefault yields a default
        // pair whose Key is null.
        var kvp = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetEntryIdsByName().FirstOrDefault(id => id.Value == fid);
        return kvp.Key;
    }

    private FieldData[] CreateFieldData(Dictionary<string, string> settings)
    {
        List<FieldData> data = new List<FieldData>(settings.Count);
        
        foreach(KeyValuePair<string, string> kvp in settings)
        {
            // One unknown name rejects the whole set, so no partial field data is returned.
            if(Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetEntryIdsByName().ContainsKey(kvp.Key) == false)
            {
                Logging.WriteError("Specified metadata field '{0}' does not exist in file store database.", kvp.Key);
                return null;
            }
                
            string fieldID = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetEntryIdsByName()[kvp.Key];

            data.Add(new FieldData() { Data = kvp.Value, FieldId = fieldID });
        }
        
        return data.ToArray();
    }

    private bool? FindExistingFile(string milestoneFolderPath, string targetFileName, string existingFileMode, out string id, out string newFileName)
    {
        id = null;
        // The caller's name is returned unchanged unless "renamed" mode finds a clash.
        newFileName = targetFileName;

        try
        {
            // Check for existing file/files
            EntriesResult entriesResult = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetFileEntries(milestoneFolderPath);

            // Stored for every later HasCredential call in this and the other helpers.
            this.credentials = entriesResult.Credentials;

            // Null credentials are taken to mean that the folder listing has no such folder.
            if (this.credentials == null)
            {
                Logging.WriteError("Folder '{0}' not found.", this.GetTargetFolder() );
                return false;
            }

            if(HasCredential(Credential.ManageFiles) == false)
            {
                Logging.WriteError("You do not have sufficient credentials to import into the folder '{0}'", this.GetTargetFolder() );
                return false;
            }

            // Name comparison is case-insensitive through ToLower, and the first match is used.
            if (entriesResult.Entries.Any( entry => entry.Name.ToLower() == targetFileName.ToLower() ))
            {
                FileSystemEntry entry = entriesResult.Entries.First( e => e.Name.ToLower() == targetFileName.ToLower() );

                // The mode comes from settings.GetPageKind(); any other value leaves id null and
                // the name unchanged.
                switch(existingFileMode)
                {
                    case "enabled":
                        // Only this mode reports an id, which makes ImportFile update the existing
                        // entry.
                        id = entry.Id;
                        break;

                    case "renamed":
                        // The generated name is checked against every entry name in the folder,
                        // not only files.
                        newFileName = TemplateHelpers.GenerateUniqueFileName(targetFileName, entriesResult.Entries.Select( entry2 => entry2.Name ) );
                        break;

                    case "error":
                        Logging.WriteError("File '{0}' already exists in target folder '{1}'", targetFileName, this.GetTargetFolder() );
                        return false;
                }
            }
        }
        catch (ServerRESTException ex)
        {
            Logging.WriteError("Error retrieving folder information for " + this.GetTargetFolder() + ": ", ex);
            // The server's sub-message is logged when present, otherwise the exception message.
            Logging.WriteError(ex.SubMessage ?? ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            Logging.WriteError("Error retrieving folder information for " + this.GetTargetFolder() + ": ", ex);
            return false;
        }

        return true;
    }

    private bool ArchiveExistingVersion(string id, DateRangeFilter archiveFilter, EvaluationVars vars, ref EntryLock ret)
    {
        // Archiving is only reached when settings enable it, so a missing date filter counts as a
        // configuration error.
        if (archiveFilter == null)
        {
            Logging.WriteError("Error archiving existing version of {0}: ", this.GetTargetPath() );
            Logging.WriteError("No archival parameters specified");
            return false;
        }

        if (this.HasCredential(Credential.PromoteFiles) == false)
        {
            Logging.WriteError("Error archiving existing version of {0}: ", this.GetTargetPath() );
            Logging.WriteError("You do not have sufficient credentials for archiving/deleting files in folder '{0}'", this.GetTargetFolder() );
            return false;
        }

        try
        {
            // Locks only if no earlier step already did; the lock goes back through ret so
            // ImportFile disposes it.
            if(ret == null)
                ret = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().AcquireLock(new string[] { id }, false, false);

            // The archive date comes from the configured filter evaluated against the current
            // variables.
            DateTime archiveDate = archiveFilter.ComputeEndDate(vars);

            MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().ArchiveFile(id, archiveDate, false, FileSystemEditOptions.None);

            // The date is logged in invariant culture, with day, full month name and year.
            Logging.WriteInfo("Existing version of {0} archived, archiving date: {1}", this.GetTargetPath(), archiveDate.ToString("d MMMM yyyy", CultureInfo.InvariantCulture) );
        }
        catch (Exception ex)
        {
            Logging.WriteError("Error archiving existing version of " + this.GetTargetPath() + ": ", ex);
            return false;
        }

        return true;
    }

    private bool ImportAsNewVersion(FileDataInfo fileInfo, CKVersion version, FieldData[] fields, ref EntryLock ret)
    {
        // Checked before any server call, so a missing right never leaves a partial version.
        if (this.HasCredential(Credential.VersionCreate) == false)
        {
            Logging.WriteError(MelnoTec.Common.tr.@_("Error importing '{0}' as a new version of existing version: ", this.GetTargetPath()));
            Logging.WriteError(MelnoTec.Common.tr.@_("You do not have sufficient credentials for importing versions of files in folder '{0}'", this.GetTargetFolder()));
            return false;
        }

        try
        {
            // The next version is the file's MaxVersion stepped by the configured increment
            // (IsInvalid steps it); it is rejected if the step gives no new displayed version.
            if (version == CKVersion.Zero)
            {
                // Get next version
                version = new CKVersion(fileInfo.MaxVersion);

                // Both the increment and the displayed-field count are read from the server
                // connection's configuration.
                CKVersion versionIncrement = new CKVersion(MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().Configuration.DefaultVersionIncrement);

                // Thrown rather than returned, so the catch below logs it like any server error
                // and returns false.
                if (VersionIncrementCheck.IsInvalid(version, versionIncrement, MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().Configuration.DisplayedVersionFields) == true)
                    throw new Exception(MelnoTec.Common.tr.@_("Combination of next version number and DMS version increment settings is resulting in invalid versions"));
            }

            // These are the same objects UpdateExistingFile may already have stamped; here each
            // gets the file id and the explicit version string.
            foreach (var fieldData in fields)
            {
                fieldData.FileId = fileInfo.Id;
                fieldData.Version = version.ToString();
            }

            VersionInfo newVersionInfo = new VersionInfo();
            
            newVersionInfo.Id = fileInfo.Id;
            newVersionInfo.Version = version.ToString();
            newVersionInfo.FieldData = fields;
            
            // Acquire lock on file
            if(ret == null)
                ret = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().AcquireLock(new string[] { fileInfo.Id }, false, false);

            // The version is created under the lock taken in an earlier step or just above.
            MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().CreateVersion(newVersionInfo, false, FileSystemEditOptions.None);

            // The version shown in the log uses only the configured number of displayed fields.
            Logging.WriteInfo("{0} imported as version {1} of existing file", this.GetTargetPath(), version.ToString(1, MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().Configuration.DisplayedVersionFields) );
        }
        catch (Exception ex)
        {
            Logging.WriteError("Error importing '" + this.GetTargetPath() + "' as a new version of existing file: ", ex);
            return false;
        }

        return true;
    }

    private bool UpdateExistingFile(FileDataInfo fileInfo, string sourcePath, FieldData[] fields, IFileLock fileLockProvider)
    {
        try
        {
            // A non-null Archived value blocks replacing the content.
            if (fileInfo.Archived != null)
            {
                Logging.WriteError("Unable to update existing archived entry '{0}'", this.GetTargetPath() );
                return false;
            }

            // The stream comes from the lock provider, which may throw FileLockedException; that
            // exception is rethrown below for the caller.
            using (Stream fileContentStream = fileLockProvider.OpenFile(sourcePath))
            {
                // Content is replaced before metadata, so a later ModifyFile failure leaves the
                // new content with the old metadata.
                MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().UpdateFile( MelnoTec.Common.Singleton<ConsoleProgressStatus, ConsoleProgressStatus>.Instance, fileInfo.Id, fileContentStream, FileSystemEditOptions.None);
            }

            // Update existing file metadata, avoiding the unnecessary server load of setting versions for each fielddata on new versions of an existing file (since they're inherited from the parent)
            foreach (var fieldData in fields)
            {
                fieldData.FileId = fileInfo.Id;
                // A null version leaves the metadata on the file entry itself, not on a specific
                // version.
                fieldData.Version = null;
            }

            // Replaces the entry's whole field list with the merged set from PrepareMetadata.
            fileInfo.FieldData = fields;

            MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().ModifyFile( fileInfo, FileSystemEditOptions.None );

            Logging.WriteInfo("{0} successfully updated", this.GetTargetPath() );
            return true;
        }
        catch (FileLockedException)
        {
            // Allow the caller to handle this logging + queue add stuff
            throw;
        }
        catch(Exception ex)
        {
            Logging.WriteError("Error updating existing entry '" + this.GetTargetPath() + "': ", ex);
            return false;
        }
    }

    private bool ImportNewFile(string folderPath, string targetFileName, string sourcePath, FieldData[] fields, IFileLock fileLockProvider, out string id, out FileDataInfo fileInfoResult, out EntryLock ret)
    {
        id = null;
        fileInfoResult = null;
        ret = null;

        try
        {
            // Checks the name again with a fresh listing, which catches an unrecognised mode
            // meeting a name that is already taken.
            if (MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetEntries(folderPath).Entries.Any( entry => entry.Name.ToLower() == targetFileName.ToLower() ) == true)
            {
                Logging.WriteError("File with name '{0}' already exists in target folder '{1}'", targetFileName, this.GetTargetFolder());
                return false;
            }

            // The ImportFiles right is checked after the name clash and before the source is
            // opened.
            if (this.HasCredential(Credential.ImportFiles) == false)
            {
                Logging.WriteError("You do not have sufficient credentials for importing files into folder '{0}'", this.GetTargetFolder());
                return false;
            }

            using (Stream fileContentStream = fileLockProvider.OpenFile(sourcePath))
            {
                FileInfo fileInfo = null;

                try
                {
                    // The FileInfo constructor does not touch the disk and throws only for a
                    // malformed path; a null fileInfo is still passed on for the import dates.
                    fileInfo = new FileInfo(sourcePath);
                }
                catch
                {
                    // This might need to be allowed to be silently swallowed if we're importing file systems with no meaningful dates set on file system, etc
                }

                // If an exception is thrown here, ensure that it is handled in the calling code
                id = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().CreateFile(MelnoTec.Common.Singleton<ConsoleProgressStatus, ConsoleProgressStatus>.Instance, folderPath, targetFileName, fileContentStream, fields, FileSystemEditOptions.None, FileImportDatesExtensions.GetFileImportDates(fileInfo) );
            }

            // Acquire lock on the file
            ret = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().AcquireLock(new string[] { id }, false, false);

            // Retrieve file info
            fileInfoResult = MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetDmsConnection().GetFile(id);

            // Reload folder listing cache
            MelnoTec.Common.Singleton<DmsSessionManager, DmsSessionManager>.Instance.RefreshCacheEntry(folderPath, false, true);

            Logging.WriteInfo("New {0} imported", this.GetTargetPath() );
            return true;
        }
        catch(FileLockedException)
        {
            // Allow the caller to handle this logging + queue add stuff
            throw;
        }
        catch(ServerRESTException ex)
        {
            Logging.WriteError("Error importing new file {0} : ", this.GetTargetPath() );
            // The server's sub-message is logged when present, otherwise the exception message.
            Logging.WriteError(ex.SubMessage ?? ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            Logging.WriteError("Error importing new file " + this.GetTargetPath() + " : ", ex);
            return false;
        }
    }
}
