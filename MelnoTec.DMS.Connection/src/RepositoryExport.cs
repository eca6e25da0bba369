/*
 * Copies a subtree of a DMS connection into a new .dmsx repository file created with the given
 * password: metadata fields, folders, files with their version history and subfiles, and links.
 * Export runs fixed phases inside one PAC transaction, and each phase needs what the earlier ones
 * produced. CreateFields fills m_fieldMap, and the folder walk feeds FolderMap, FileList and
 * LinkList. ProcessFileData turns FileList into an ordered queue of ExportItem actions, which
 * ProcessFiles consumes while downloads arrive. ProcessLinks then resolves link targets through
 * the file and folder maps. Any failure rolls the transaction back and deletes the destination
 * file; success makes it read-only, saves it and writes a report beside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;

namespace MelnoTec.DMS.Connection
{
    public class RepositoryExport : ExportBase
    {
        public RepositoryExport(IExportHandler handler, DMSConnection source, string exportRootId, string basePath, string password, bool latestVersionOnly = false)
            : base(handler, source, exportRootId)
        {
            // The name starts with the start timestamp in yyyyMMdd_HHmm form and ends in .dmsx.
            // The value CheckFileName returns is the path that CheckParameters tests, Export
            // writes and the failure path deletes.
            m_dstFile = CheckFileName(basePath, m_StartTimeStamp.ToString("yyyyMMdd_HHmm") + "_MelveVo_" + tr._("Export", new object[] { }) + ".dmsx");
            // Kept only until Export passes it to PACFile.NewPac.
            m_password = password;
            m_latestVersionOnly = latestVersionOnly;
        }

        /// <summary>
        /// Exposes the source connection so the recursive helpers, which receive this, can read
        /// from it.
        /// </summary>
        public DMSConnection Connection { get { return m_source; } }
        /// <summary>
        /// Null until Export creates the repository, so it is only usable during the export phases.
        /// </summary>
        internal PACFile PAC { get { return m_pac; } }
        /// <summary>
        /// All three maps are keyed by source (DMS) ids and hold the matching ids inside the new
        /// repository; later phases look targets up here.
        /// </summary>
        internal Dictionary<string, string> FieldMap { get { return m_fieldMap; } }
        internal Dictionary<string, string> FileMap { get { return m_fileMap; } }
        /// <summary>
        /// Adds to the base class folder counter; nothing in this class calls it.
        /// </summary>
        internal void IncrementFolderCount() { m_FolderCount += 1; }
        internal Dictionary<string, string> FolderMap { get { return m_folderMap; } }
        /// <summary>
        /// Nothing in this class adds to this list; ProcessFileData reads it and removes files
        /// whose metadata could not be loaded.
        /// </summary>
        internal List<ExportFile> FileList { get { return m_fileList; } }
        /// <summary>
        /// Each entry pairs a path with a link entry; all are resolved only after files and folders
        /// exist.
        /// </summary>
        internal List<Tuple<string, FileSystemEntry>> LinkList { get { return m_linkList; } }

        /// <summary>
        /// Returns true only if every phase succeeded, the user did not cancel, and the final save
        /// went through. In every other case the destination file is removed.
        /// </summary>
        public override bool Export(IProgressStatus progress)
        {
            // An existing destination aborts here before anything is created, so a file that is
            // already there is never overwritten or deleted by the failure path.
            bool success = CheckParameters();
            if (!success) return false;

            AddMessage(tr._("Der Export wurde gestartet.", new object[] { }));

            try
            {
                // The repository is written to m_dstFile right away, so from this point the file
                // exists on disk and must be deleted if the export fails.
                m_pac = PACFile.NewPac(progress, m_password);
                var config = new PacConfiguration();
                // The project name uses the current local time and the source name, while the file
                // name uses the stored start timestamp, so the two can differ by the time spent so
                // far.
                config.Project = tr._("Export", new object[] { }) + " " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + " (" + m_source.Name + ")";
                // Copying the version display settings keeps version strings in the target
                // rendered with the same number of fields as in the source.
                config.DisplayedVersionFields = m_source.Configuration.DisplayedVersionFields;
                config.DefaultVersionIncrement = m_source.Configuration.DefaultVersionIncrement;
                m_pac.ModifyConfiguration(config);
                m_pac.SaveTo(progress, m_dstFile);
                // Automatic saving is turned off after the first save, so the changes of all
                // phases collect in memory until the final Dispose.
                m_pac.AutoSave = false;
            }
            catch (Exception e)
            {
                LogAndShowError(tr._("Fehler beim Erzeugen des Zielrepositories", new object[] { }), e);
                success = false;
            }

            if (success)
            {
                AddMessage(tr._("Das DMS-Repository '{0}' wurde erstellt.", new object[] { m_dstFile }));

                // All phase changes share this transaction; it is committed only when every phase
                // succeeded and nothing was cancelled, otherwise it is rolled back as a whole.
                using (var transaction = new PACTransaction(m_pac))
                {
                    try
                    {
                        // Each phase runs only if the previous one succeeded. The order matters:
                        // version fields need FieldMap, the file queue needs FileList from the
                        // folder walk, downloads need the queue, and links need FileMap and
                        // FolderMap.
                        if (success) success = CreateFields(progress);
                        if (success) success = ProcessFolders(progress);
                        if (success) success = ProcessFileData(progress);
                        if (success) success = ProcessFiles(progress);
                        if (success) success = ProcessLinks(progress);

                        // A cancel that did not make any phase return false still leads to a
                        // rollback here.
                        success &= !progress.Cancel;

                        if (success) transaction.CommitTransaction();
                        else transaction.RollbackTransaction();
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is silent: no error message is logged, only the result
                        // turns false.
                        success = false;
                    }
                    catch (Exception e)
                    {
                        LogAndShowError(tr._("Fehler beim Export", new object[] { }), e);
                        success = false;
                    }
                }
            }

            if (success)
            {
                try
                {
                    // Dispose runs with the 80–100 part of the progress attached as background
                    // saving progress, and its errors are reported as saving errors.
                    m_pac.MakeReadOnly();
                    using (var savingProgress = progress.GetProgressRange(80, 100))
                    {
                        m_pac.BackgroundSavingProgress = savingProgress;
                        m_pac.Dispose();
                    }
                }
                catch (Exception e)
                {
                    LogAndShowError(tr._("Fehler beim Speichern", new object[] { }), e);
                    success = false;
                }
            }

            // Cleanup errors are swallowed so that a failing delete never replaces the result
            // already reached.
            if (!success)
            {
                try
                {
                    m_pac.Dispose();
                    File.Delete(m_dstFile);
                }
                catch 
                {
                }
            }

            // Called for both outcomes; the extra report parameters and the report file follow
            // only on success.
            ReportResult(success, progress);

            if (success)
            {
                m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Target_Repository, m_dstFile));
                // The export mode is recorded as 1 for latest-version-only and 0 for the full
                // history.
                m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Export_Mode, m_latestVersionOnly ? 1 : 0));
                // The report is written into the same directory as the repository file.
                SaveReport(Path.GetDirectoryName(m_dstFile));
            }

            return success;
        }

        protected override bool CheckParameters()
        {
            // Rejects an existing destination before the base checks run.
            if (File.Exists(m_dstFile))
            {
                LogAndShowError(tr._("Die Datei '{0}' existiert bereits. Der Vorgang wird abgebrochen.", new object[] { m_dstFile }));
                return false;
            }

            return base.CheckParameters();
        }

        /// <summary>
        /// First creates a fixed "System" group of 14 "[Original] …" fields that receive the
        /// source's system metadata as plain text, storing their new ids in m_fieldMap under fixed
        /// keys that CreateVersion and FinishFile use. Then copies the user-defined field tree.
        /// Returns false on any error or cancellation.
        /// </summary>
        private bool CreateFields(IProgressStatus progress)
        {
            progress.Status(-1, tr._("Erzeuge Systemmetadatenfelder...", new object[] { }));

            try
            {
                // The same id string is used for this group, for the "Export" group below, and to
                // fetch the source's field tree.
                var sysGroup = m_pac.CreateFieldGroup("00000000-0000-4000-a000-000000000001", "System");
                // All of these are single-line fields except the additional-information field,
                // which is created as "text".
                m_fieldMap["00000000-0000-4000-a000-100000000001"] = m_pac.CreateField(sysGroup, "[Original] Erzeugt am", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000002"] = m_pac.CreateField(sysGroup, "[Original] Erzeugt von", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000018"] = m_pac.CreateField(sysGroup, "[Original] Erzeugung ausgeführt durch", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000003"] = m_pac.CreateField(sysGroup, "[Original] Modifiziert am", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000004"] = m_pac.CreateField(sysGroup, "[Original] Modifiziert von", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000014"] = m_pac.CreateField(sysGroup, "[Original] Modifizierung ausgeführt durch", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000005"] = m_pac.CreateField(sysGroup, "[Original] Archiviert am", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000006"] = m_pac.CreateField(sysGroup, "[Original] Archiviert von", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000015"] = m_pac.CreateField(sysGroup, "[Original] Archivierung ausgeführt durch", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000007"] = m_pac.CreateField(sysGroup, "[Original] Versioniert am", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000008"] = m_pac.CreateField(sysGroup, "[Original] Versioniert von", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000016"] = m_pac.CreateField(sysGroup, "[Original] Versionierung ausgeführt durch", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000011"] = m_pac.CreateField(sysGroup, "[Original] Ablaufdatum", "line", "");
                m_fieldMap["00000000-0000-4000-a000-100000000017"] = m_pac.CreateField(sysGroup, "[Original] Zusatzinformationen", "text", "");
            }
            catch (Exception e)
            {
                LogAndShowError(tr._("Fehler beim Erzeugen der Exportfelder", new object[] { }), e);
                return false;
            }

            try
            {
                progress.Status(-1, tr._("Übernehme Metadatenfelder...", new object[] { }));
                AddMessage(tr._("Übernehme Metadatenfelder.", new object[] { }));
                // First() throws when the source returns no entry for this id; the general catch
                // below then reports it.
                var fields = m_source.GetEntries(new[] { "00000000-0000-4000-a000-000000000001" }).First();
                var exportFieldGroup = m_pac.CreateFieldGroup("00000000-0000-4000-a000-000000000001", "Export");
                // The helper receives this, so it can reach FieldMap and record the new ids of the
                // exported user fields there.
                var fieldExport = new RecursiveFieldExport(progress, this, exportFieldGroup, fields);
                fieldExport.Run();
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception e)
            {
                LogAndShowError(tr._("Fehler beim Erzeugen der Exportfelder", new object[] { }), e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks the folder tree below m_root. The walk feeds the folder map and the FileList and
        /// LinkList that the later phases consume. Cancellation returns false without a message.
        /// </summary>
        private bool ProcessFolders(IProgressStatus progress)
        {
            try
            {
                AddMessage(tr._("Übernehme Verzeichnisse.", new object[] { }));
                using (progress.GetProgressRange(-1, -1, tr._("Übernehme Verzeichnisse...", new object[] { })))
                {
                    // First() throws when the root id is not found, which ends up as a folder
                    // creation error.
                    var folder = m_source.GetEntries(new[] { m_root }).First();
                    var folderExport = new RecursiveFolderExport(progress, this, folder);
                    folderExport.Run();
                    // The exported root path goes into the report only after the walk finished
                    // without throwing.
                    m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Exported_Directory, RootFolderPath));
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception e)
            {
                LogAndShowError(tr._("Fehler beim Erzeugen der Verzeichnisse", new object[] { }), e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works in four stages. It loads metadata for every collected file into the first 10 % of
        /// the progress, drops or flags files whose data is incomplete, orders the files so that
        /// referenced subfiles come first, and turns each file into a sequence of queued actions in
        /// m_items.
        /// </summary>
        private bool ProcessFileData(IProgressStatus progress)
        {
            try
            {
                // With no files there is nothing to load; the queue stays empty and ProcessFiles
                // returns at once.
                if (FileList.Count == 0) return true;

                ExportFileData feed;

                using (var rangeProgress = progress.GetProgressRange(0, 10, tr._("Hole Dateiinformationen...", new object[] { })))
                {
                    // The third argument differs between the two modes, so the amount of version
                    // data requested depends on m_latestVersionOnly.
                    if (!LoadFileData(rangeProgress, FileList, !m_latestVersionOnly, true, out feed)) return false;
                }

                // Iterates over a snapshot because files without metadata are removed from
                // FileList inside the loop.
                foreach (var file in FileList.ToArray())
                {
                    string itemName = System.IO.Path.Combine(file.Destination, file.Entry.Name);

                    // Removing such a file here lets every later stage call feed.FileInfo on each
                    // remaining entry without checking first.
                    if (!feed.HasFileInfo(file.Entry.Id))
                    {
                        AddError(itemName, ExportReportError.ErrorType.MissingMetadata, tr._("Dateimetadaten für Datei '{0}' ({1}) konnten nicht abgerufen werden.", new object[] { file.Entry.Name, file.Entry.Id }));
                        FileList.Remove(file);
                        continue;
                    }

                    var fileInfo = feed.FileInfo(file.Entry.Id);
                    // From here on, error names use the path and name from the loaded metadata.
                    itemName = System.IO.Path.Combine(fileInfo.Path, fileInfo.Name);

                    // A file with no child entries must have a zero MaxVersion, and a file with
                    // children must have exactly as many versions in the feed. For example,
                    // NumChildren 3 with 2 versions, or with no version array at all (null != 3),
                    // is reported. The file is kept either way.
                    if (file.Entry.NumChildren == 0 && new CKVersion(fileInfo.MaxVersion).IsZero == false
                        || file.Entry.NumChildren > 0 && feed.Versions(file.Entry.Id)?.Length != file.Entry.NumChildren)
                        AddError(itemName, ExportReportError.ErrorType.MissingVersionData, tr._("Unvollständige Versionsinformationen für Datei '{0}' ({1}).", new object[] { file.Entry.Name, file.Entry.Id }));

                    // Subfiles get the same checks; only a subfile without metadata is removed
                    // from its file's SubEntries, and a version mismatch is only reported.
                    foreach (var subEntry in file.SubEntries.ToArray())
                    {
                        var subItemName = System.IO.Path.Combine(itemName, subEntry.Name);
                        if (!feed.HasFileInfo(subEntry.Id))
                        {
                            AddError(subItemName, ExportReportError.ErrorType.MissingMetadata, tr._("Dateimetadaten für Unterdatei '{0}' ({1}) konnten nicht abgerufen werden.", new object[] { subEntry.Name, subEntry.Id }));
                            file.SubEntries.Remove(subEntry);
                            continue;
                        }

                        var subFileInfo = feed.FileInfo(subEntry.Id);
                        if (subEntry.NumChildren == 0 && new CKVersion(subFileInfo.MaxVersion).IsZero == false
                            || subEntry.NumChildren > 0 && feed.Versions(subEntry.Id)?.Length != subEntry.NumChildren)
                            AddError(subItemName, ExportReportError.ErrorType.MissingVersionData, tr._("Unvollständige Versionsinformationen für Datei '{0}' ({1}).", new object[] { subFileInfo.Name, subFileInfo.Id }));
                    }
                }

                // Dependency sort: a file is placed once every SubfileId in its own GroupData and
                // in the GroupData of all its versions is already placed. Deferred files are
                // retried in repeated passes. For example, [A, B] where A groups B gives B in pass
                // one, A in pass two, so the result is [B, A].
                var sortedFileList = new List<ExportFile>();
                var handledFiles = new HashSet<string>();
                {
                    var fileList = new List<ExportFile>(FileList);
                    while (fileList.Count > 0)
                    {
                        var newFileList = new List<ExportFile>();
                        bool handled = false;
                        foreach (var file in fileList)
                        {
                            var fileInfo = feed.FileInfo(file.Entry.Id);
                            bool dependencyMissing = false;
                            // Subfile ids that never get placed, such as ids outside FileList,
                            // keep a file deferred until the final pass appends it.
                            if (fileInfo.GroupData != null)
                            {
                                foreach (var group in fileInfo.GroupData)
                                {
                                    if (!handledFiles.Contains(group.SubfileId))
                                    {
                                        dependencyMissing = true;
                                        break;
                                    }
                                }
                            }
                            if (feed.HasVersions(file.Entry.Id))
                            {
                                foreach (var ver in feed.Versions(file.Entry.Id).Where(v => v.GroupData != null))
                                {
                                    foreach (var group in ver.GroupData)
                                    {
                                        if (!handledFiles.Contains(group.SubfileId))
                                        {
                                            dependencyMissing = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (dependencyMissing)
                            {
                                newFileList.Add(file);
                                continue;
                            }
                            handledFiles.Add(file.Entry.Id);
                            sortedFileList.Add(file);
                            handled = true;
                        }
                        // A pass that places nothing means the rest can never be satisfied, for
                        // example with a cycle, so the remainder is appended in its current order
                        // and the loop ends.
                        if (!handled)
                        {
                            sortedFileList.AddRange(newFileList);
                            break;
                        }
                        fileList = newFileList;
                    }
                }

                // For each file, in sorted order, the queue gets an optional CreateFile plus
                // UpdateFile and DeleteFile actions for subfiles as the master versions advance.
                // It then gets CreateVersion for each version except a current one kept for the
                // end, UpdateFile for subfiles not on their last version, and always a closing
                // FinishFile.
                foreach (var file in sortedFileList)
                {
                    var fileInfo = feed.FileInfo(file.Entry.Id);
                    // Stays null unless the file's current version is held back for FinishFile.
                    VersionInfo masterVersion = null;
                    // Holds subfiles that end before the current master version; they are skipped
                    // for every later master version.
                    var externalSubEntries = new HashSet<string>();

                    // Becomes true once an action creating the master has been queued; DeleteFile
                    // actions for subfiles are only queued after that.
                    bool masterTriggered = false;
                    if (feed.HasVersions(fileInfo.Id))
                    {
                        foreach (var ver in feed.Versions(fileInfo.Id))
                        {
                            // In latest-only mode every version except MaxVersion is skipped, so
                            // at most one version per file reaches the queue.
                            if (m_latestVersionOnly && ver.Version != fileInfo.MaxVersion) 
                                continue;

                            foreach (var mySubEntry in file.SubEntries)
                            {
                                if (!externalSubEntries.Contains(mySubEntry.Id))
                                {
                                    var mySubFileInfo = feed.FileInfo(mySubEntry.Id);
                                    VersionInfo mySubVersion = null;
                                    if (feed.HasVersions(mySubFileInfo.Id))
                                    {
                                        // Subfile versions are paired with master versions by
                                        // equal version strings.
                                        mySubVersion = feed.Versions(mySubFileInfo.Id).FirstOrDefault(v => v.Version == ver.Version);
                                        // A subfile with no version matching this master version,
                                        // where IsHigher reports the master version above the
                                        // subfile's MaxVersion, has ended. For example, with
                                        // subfile MaxVersion 2.0 and master version 3.0, a
                                        // DeleteFile is queued if the master exists and the
                                        // subfile is excluded from here on.
                                        if (mySubVersion == null && new CKVersion(ver.Version).IsHigher(new CKVersion(mySubFileInfo.MaxVersion)))
                                        {
                                            if (masterTriggered)
                                                m_items.AddLast(new ExportItem() { Type = ExportItem.ActionType.DeleteFile, FileInfo = mySubFileInfo, VersionInfo = null, Destination = file.Entry.Id });
                                            externalSubEntries.Add(mySubEntry.Id);
                                        }

                                        // A subfile version is exported with this master version
                                        // when its BinaryVersion equals the master version, or in
                                        // latest-only mode when its Version does.
                                        if (mySubVersion != null && new CKVersion(ver.Version) == new CKVersion(mySubVersion.BinaryVersion) ||
                                            m_latestVersionOnly && mySubVersion != null && new CKVersion(ver.Version) == new CKVersion(mySubVersion.Version))
                                        {
                                            if (!masterTriggered)
                                            {
                                                // Before the first subfile update an empty master is
                                                // queued so the subfile has a parent. The subfile's
                                                // Destination is the master's source id, which
                                                // CreateFile resolves through FileMap.
                                                m_items.AddLast(new ExportItem() { Type = ExportItem.ActionType.CreateFile, FileInfo = fileInfo, VersionInfo = null, Destination = file.Destination });
                                                masterTriggered = true;
                                            }
                                            m_items.AddLast(new ExportItem() { Type = ExportItem.ActionType.UpdateFile, FileInfo = mySubFileInfo, VersionInfo = mySubVersion, Destination = file.Entry.Id, ForceDownload = m_latestVersionOnly });
                                        }
                                    }
                                }
                            }

                            // The current version of a file that sits on its last version is not
                            // queued here; FinishFile creates it after setting the file's fields,
                            // using masterVersion.
                            if (ver.Version == fileInfo.MaxVersion && fileInfo.OnLastVersion)
                            {
                                masterVersion = ver;
                                continue;
                            }

                            // ForceDownload is set in latest-only mode.
                            m_items.AddLast(new ExportItem() { Type = ExportItem.ActionType.CreateVersion, FileInfo = fileInfo, VersionInfo = ver, Destination = file.Destination, ForceDownload = m_latestVersionOnly });
                            masterTriggered = true;
                        }
                    }

                    foreach (var subEntry in file.SubEntries)
                    {
                        // Deleted subfiles get no update of their current state.
                        if (subEntry.Type == FileSystemEntryType.DeletedFile)
                        {
                            continue;
                        }

                        var subFileInfo = feed.FileInfo(subEntry.Id);
                        // A subfile not on its last version gets an extra UpdateFile without
                        // VersionInfo after all versions, carrying its current state.
                        if (!subFileInfo.OnLastVersion)
                            m_items.AddLast(new ExportItem() { Type = ExportItem.ActionType.UpdateFile, FileInfo = subFileInfo, VersionInfo = null, Destination = file.Entry.Id });
                    }

                    // FinishFile is always the last action of a file and receives the held-back
                    // current version, or null.
                    m_items.AddLast(new ExportItem() { Type = ExportItem.ActionType.FinishFile, FileInfo = fileInfo, VersionInfo = masterVersion, Destination = file.Destination, ForceDownload = m_latestVersionOnly });
                }
            }
            catch (Exception e)
            {
                LogAndShowError(tr._("Fehler beim Laden von Metadaten", new object[] { }), e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Consumes m_items strictly in order. LoadFileContent is asked for the data of every
        /// download item, and the callback applies each arriving stream to the item it belongs to,
        /// running the queued actions without data that precede it. After the downloads, the
        /// remaining items are handled: downloads never received are reported, and all other
        /// actions run. Progress covers 10–80 %.
        /// </summary>
        private bool ProcessFiles(IProgressStatus progress)
        {
            try
            {
                if (m_items.Count == 0) return true;

                // Once a download is being applied, this holds the callback's thread id; the
                // filter below returns false for updates from that thread, so the repository
                // operations running inside the callback do not drive this progress range.
                int blockThreadId = -1;

                ProgressStatusFilterDelegate blockProgressUpdates = (ref double val, ref string line1, ref string line2, ref bool force) =>
                {
                    return Thread.CurrentThread.ManagedThreadId != blockThreadId;
                };

                using (var rangeProgress = progress.GetProgressRange(10, 80, null, null, blockProgressUpdates))
                {
                    // Runs a queued action that has no download data.
                    Action<ExportItem> applyAction = (item) =>
                    {
                        switch (item.Type)
                        {
                            // The overloads without a stream create an empty placeholder, or leave
                            // the file alone when it does not exist yet.
                            case ExportItem.ActionType.CreateFile:
                                CreateFile(rangeProgress, item);
                                break;
                            case ExportItem.ActionType.CreateVersion:
                                CreateVersion(rangeProgress, item);
                                break;
                            case ExportItem.ActionType.FinishFile:
                                FinishFile(rangeProgress, item);
                                break;
                            case ExportItem.ActionType.UpdateFile:
                                UpdateFile(rangeProgress, item);
                                break;
                            case ExportItem.ActionType.DeleteFile:
                                DeleteFile(rangeProgress, item);
                                break;
                        }
                    };

                    // Runs once per received download with its id and data stream, and consumes
                    // the queue from the front.
                    DMSConnection.MultiFileDownloadDelegate fileLoadCallback = (id, stream) =>
                    {
                        // A download after the queue has been emptied cannot belong to any item,
                        // so it is reported and dropped.
                        if (m_items.Count == 0)
                        {
                            AddError(id.FileId, ExportReportError.ErrorType.UnrequestedFileDownload, tr._("Download für nicht angeforderten Typ erhalten ({0}).", new object[] { id.FileId }));
                            return;
                        }

                        // Actions without data ahead of the download run first, so that, for
                        // example, a master queued by CreateFile exists before its subfile's data
                        // is written.
                        while (m_items.First.Value.IsDownload == false)
                        {
                            var item = m_items.First.Value;
                            m_items.RemoveFirst();

                            applyAction(item);
                        }

                        var next = m_items.First.Value;

                        // If the download belongs to an item further back, every download item
                        // skipped on the way is reported as missing data, and the non-download
                        // actions between them are still applied. A download that matches
                        // nothing in the queue is reported as unrequested and dropped.
                        if (!next.Matches(id))
                        {
                            if (m_items.Any(i => i.Matches(id)))
                            {
                                while (next.Matches(id) == false)
                                {
                                    // next is always the first queue element here, so RemoveFirst
                                    // removes exactly the item being skipped.
                                    m_items.RemoveFirst();

                                    if (!next.IsDownload)
                                    {
                                        applyAction(next);
                                        next = m_items.First.Value;
                                        continue;
                                    }

                                    string itemName = System.IO.Path.Combine(next.FileInfo.Path, next.FileInfo.Name);
                                    if (next.VersionInfo != null)
                                        AddError(itemName + " (" + next.VersionInfo.Version + ")", ExportReportError.ErrorType.MissingFileDownload, tr._("Daten für Version '{0}' der Datei '{1}' ({2}) nicht erhalten.", new object[] { next.VersionInfo.Version, System.IO.Path.Combine(next.FileInfo.Path, next.FileInfo.Name), next.FileInfo.Id }));
                                    else
                                        AddError(itemName, ExportReportError.ErrorType.MissingFileDownload, tr._("Daten der Datei '{0}' ({1}) nicht erhalten.", new object[] { System.IO.Path.Combine(next.FileInfo.Path, next.FileInfo.Name), next.FileInfo.Id }));

                                    next = m_items.First.Value;
                                }
                            }
                            else
                            {
                                AddError(id.FileId, ExportReportError.ErrorType.UnrequestedFileDownload, tr._("Download für nicht angeforderten Typ erhalten ({0}).", new object[] { id.FileId }));
                                return;
                            }
                        }

                        // Removes the matched item; from here on, progress updates from this
                        // thread are blocked.
                        m_items.RemoveFirst();
                        blockThreadId = Thread.CurrentThread.ManagedThreadId;

                        // A version string counts as valid when it is not blank and not the zero
                        // version; only valid strings are renumbered.
                        Func<string, bool> valid = (s) =>
                        {
                            return !String.IsNullOrWhiteSpace(s) && new CKVersion(CKVersion.Zero) != new CKVersion(s);
                        };

                        // Copies the version and hash before any renumbering, so the report
                        // records the source's version.
                        var originalVersion = next.VersionInfo == null ? null : new VersionInfo() { Version = next.VersionInfo.Version, Hash = next.VersionInfo.Hash };
                        if (m_latestVersionOnly)
                        {
                            if (next.VersionInfo != null)
                            {
                                if (valid(next.VersionInfo.Version))
                                    next.VersionInfo.Version = m_latestVersionNumber.ToString();
                                if (valid(next.VersionInfo.BinaryVersion))
                                    next.VersionInfo.BinaryVersion = m_latestVersionNumber.ToString();
                            }
                            if (next.FileInfo != null)
                            {
                                if (valid(next.FileInfo.MaxVersion))
                                    next.FileInfo.MaxVersion = m_latestVersionNumber.ToString();
                                if (valid(next.FileInfo.BinaryVersion))
                                    next.FileInfo.BinaryVersion = m_latestVersionNumber.ToString();
                            }

                            var groups = new List<GroupData>();
                            if (next.FileInfo?.AttachmentData?.Any() == true)
                                groups.AddRange(next.FileInfo.AttachmentData);
                            if (next.VersionInfo?.AttachmentData?.Any() == true)
                                groups.AddRange(next.VersionInfo.AttachmentData);

                            foreach (var g in groups)
                                if (valid(g.SubfileVersion))
                                    g.SubfileVersion = m_latestVersionNumber.ToString();
                        }

                        // Only these three types are applied with data; an item of another type is
                        // removed without an action but still counted.
                        switch (next.Type)
                        {
                            case ExportItem.ActionType.CreateVersion:
                                CreateVersion(rangeProgress, next, stream);
                                m_Report.Append(new ExportReportFile(next.FileInfo, originalVersion));
                                break;
                            case ExportItem.ActionType.FinishFile:
                                FinishFile(rangeProgress, next, stream);
                                // A file on its last version is reported with its version; any
                                // other file is reported without one.
                                if (next.FileInfo.OnLastVersion)
                                    m_Report.Append(new ExportReportFile(next.FileInfo, originalVersion));
                                else m_Report.Append(new ExportReportFile(next.FileInfo));
                                break;
                            case ExportItem.ActionType.UpdateFile:
                                UpdateFile(rangeProgress, next, stream);
                                m_Report.Append(new ExportReportFile(next.FileInfo, originalVersion));
                                break;
                        }
                        // Counts each download that was matched and applied.
                        ++m_FileCount;
                    };

                    // downloadCnt is increased while ToArray enumerates the projection, so the
                    // status texts are numbered in queue order, for example "[3/10] 'plan.dwg'
                    // (2.0)".
                    int numDownloads = m_items.Where(i => i.IsDownload).Count();
                    int downloadCnt = 0;

                    // When LoadFileContent returns false, the queue is left as it is and the phase
                    // fails.
                    if (!LoadFileContent(rangeProgress, m_items.Where(i => i.IsDownload).Select(e =>
                        {
                            var elem = e.DownloadElement;
                            elem.StatusMessage = string.Format("[{0}/{1}] '{2}'", ++downloadCnt, numDownloads, e.FileInfo.Name);
                            if (e.Type == ExportItem.ActionType.CreateVersion)
                                elem.StatusMessage += " (" + CKVersion.ToString(e.VersionInfo.Version, 1, m_source.Configuration.DisplayedVersionFields) + ")";
                            else if (e.Type == ExportItem.ActionType.UpdateFile && e.VersionInfo != null)
                                elem.StatusMessage += " (" + CKVersion.ToString(e.VersionInfo.Version, 1, m_source.Configuration.DisplayedVersionFields) + ")";
                            return new DownloadElement { Element = elem, Size = e.Size, ErrorName = System.IO.Path.Combine(e.FileInfo.Path, e.FileInfo.Name), Path = e.FileInfo.Path };
                        }).ToArray(), fileLoadCallback))
                        return false;

                    // Everything still queued after the last download: downloads that never
                    // arrived are reported as missing, and every other action is applied.
                    while (m_items.Count > 0)
                    {
                        var pending = m_items.First.Value;
                        m_items.RemoveFirst();

                        if (pending.IsDownload)
                        {
                            string pendingName = System.IO.Path.Combine(pending.FileInfo.Path, pending.FileInfo.Name);
                            if (pending.VersionInfo != null)
                                AddError(pendingName + " (" + pending.VersionInfo.Version + ")", ExportReportError.ErrorType.MissingFileDownload, tr._("Daten für Version '{0}' der Datei '{1}' ({2}) nicht erhalten.", new object[] { pending.VersionInfo.Version, pendingName, pending.FileInfo.Id }));
                            else
                                AddError(pendingName, ExportReportError.ErrorType.MissingFileDownload, tr._("Daten der Datei '{0}' ({1}) nicht erhalten.", new object[] { pendingName, pending.FileInfo.Id }));
                            continue;
                        }

                        applyAction(pending);
                    }
                }
            }
            catch (Exception e)
            {
                LogAndShowError(tr._("Fehler beim Herunterladen von Dateien", new object[] { }), e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each collected link is resolved through FileMap or FolderMap depending on its type.
        /// Links whose target was not exported, or that have no target, are skipped without a
        /// message. Cancellation is checked before each link.
        /// </summary>
        private bool ProcessLinks(IProgressStatus progress)
        {
            try
            {
                progress.Status(81, tr._("Erzeuge Verknüpfungen...", new object[] { }));
                foreach (var tuple in m_linkList)
                {
                    if (progress.Cancel) return false;

                    var path = tuple.Item1;
                    var item = tuple.Item2;
                    string targetId = null;
                    if (!String.IsNullOrEmpty(item.LinkTo))
                    {
                        // Entries of any other type leave targetId null and are skipped.
                        if (item.Type == FileSystemEntryType.FileLink)
                            m_fileMap.TryGetValue(item.LinkTo, out targetId);
                        else if (item.Type == FileSystemEntryType.FolderLink)
                            m_folderMap.TryGetValue(item.LinkTo, out targetId);

                        if (!String.IsNullOrEmpty(targetId))
                            PAC.CreateLink(path, targetId, item.Name);
                    }
                }
            }
            catch (Exception e)
            {
                LogAndShowError(tr._("Fehler beim Erzeugen von Verknüpfungen", new object[] { }), e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Destination is either the source id of a master file (the subfile case, resolved through
        /// FileMap) or is passed on directly to the repository. The new id is recorded in FileMap
        /// under the source id in both cases.
        /// </summary>
        private string CreateFile(IProgressStatus progress, ExportItem item, Stream data, PacFieldData[] fields)
        {
            try
            {
                if (FileMap.ContainsKey(item.Destination))
                    return FileMap[item.FileInfo.Id] = PAC.CreateFile(progress, FileMap[item.Destination], item.FileInfo.Name, data, fields);
                else return FileMap[item.FileInfo.Id] = PAC.CreateFile(progress, item.Destination, item.FileInfo.Name, data, fields);
            }
            catch (Exception e)
            {
                // On failure an error is recorded and an empty placeholder is created instead, so
                // later versions, links and subfiles still find a target.
                string itemName = System.IO.Path.Combine(item.FileInfo.Path, item.FileInfo.Name);
                if (item.VersionInfo != null)
                    AddError(itemName, ExportReportError.ErrorType.Failed, tr._("Die Version {0} der Datei '{1}' konnte nicht exportiert werden: {2}", new object[] { item.VersionInfo.Version, itemName, e.Message }));
                else
                    AddError(itemName, ExportReportError.ErrorType.Failed, tr._("Die Datei '{0}' konnte nicht exportiert werden: {1}", new object[] { itemName, e.Message }));

                using (var emptyData = new MemoryStream())
                {
                    if (FileMap.ContainsKey(item.Destination))
                    {
                        // Subfile case: the empty subfile is attached to the master, and the
                        // master, not the subfile, gets the failure suffix.
                        var createdId = FileMap[item.FileInfo.Id] = PAC.CreateFile(progress, FileMap[item.Destination], item.FileInfo.Name, emptyData, fields);
                        var masterEntry = PAC.GetEntry(FileMap[item.Destination]);
                        var masterName = Path.GetFileNameWithoutExtension(masterEntry.Name);
                        // A name that already ends in the suffix is left alone, so repeated
                        // failures do not stack suffixes.
                        if (!masterName.EndsWith(ExportFailedSuffix))
                        {
                            masterName += ExportFailedSuffix;
                            int attempt = 1;
                            // Sibling names of every entry type are collected; the candidate, for
                            // example "plan.dwg" becoming "plan_EXPORT_FAILED.dwg", is used only
                            // if no sibling has that name.
                            var siblingNames = new HashSet<string>(PAC.GetEntries(masterEntry.Parent, AllEntryTypes).Select(ee => ee.Name));
                            while (attempt++ < 100)
                            {
                                var newName = masterName + Path.GetExtension(masterEntry.Name);
                                if (!siblingNames.Contains(newName))
                                {
                                    PAC.MoveEntry(masterEntry.Id, null, newName);
                                    break;
                                }
                            }
                        }
                        return createdId;
                    }

                    // Non-subfile case: if the suffixed name is free, the placeholder is created
                    // under the suffixed base name; otherwise it keeps the original name.
                    var folderEntry = PAC.GetEntry(item.Destination);
                    var failedName = Path.GetFileNameWithoutExtension(item.FileInfo.Name);
                    if (!failedName.EndsWith(ExportFailedSuffix))
                    {
                        failedName += ExportFailedSuffix;
                        int attempt = 1;
                        var siblingNames = new HashSet<string>(PAC.GetEntries(folderEntry.Parent, AllEntryTypes).Select(ee => ee.Name));
                        while (attempt++ < 100)
                        {
                            var newName = failedName + Path.GetExtension(folderEntry.Name);
                            if (!siblingNames.Contains(newName))
                                return FileMap[item.FileInfo.Id] = PAC.CreateFile(progress, item.Destination, failedName, emptyData, fields);
                        }
                    }
                    return FileMap[item.FileInfo.Id] = PAC.CreateFile(progress, item.Destination, item.FileInfo.Name, emptyData, fields);
                }
            }
        }

        /// <summary>
        /// Used by queued CreateFile actions: creates an empty master without fields; its content
        /// and fields come later from CreateVersion, UpdateFile or FinishFile.
        /// </summary>
        private void CreateFile(IProgressStatus progress, ExportItem item)
        {
            CreateFile(progress, item, new MemoryStream(), null);
        }

        /// <summary>
        /// Creates one historic version. Its fields are the source fields that were exported,
        /// mapped through FieldMap, plus the "[Original] Versioniert …" metadata. Subfile links
        /// only name subfiles already in FileMap, which is why files are sorted by dependency. If
        /// the file does not exist yet, it is created from data, or nothing happens without data.
        /// </summary>
        private void CreateVersion(IProgressStatus progress, ExportItem item, Stream data = null)
        {
            List<PacFieldData> fields;

            if (item.VersionInfo.FieldData != null)
            {
                // Fields that were not exported have no FieldMap entry and are dropped.
                fields = item.VersionInfo.FieldData.Where(ff => FieldMap.ContainsKey(ff.FieldId))
                        .Select(ff => new PacFieldData { FieldId = FieldMap[ff.FieldId], Data = ff.Data }).ToList();
            }
            else fields = new List<PacFieldData>();

            fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000008"], Data = item.VersionInfo.CreatedBy });
            if (!String.IsNullOrWhiteSpace(item.VersionInfo.CreatedOnBehalfOf))
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000016"], Data = item.VersionInfo.CreatedOnBehalfOf });
            // Timestamps are stored as text in dd.MM.yyyy HH:mm:ss form because the target fields
            // are line fields.
            fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000007"], Data = item.VersionInfo.Created.ToString("dd.MM.yyyy HH:mm:ss") });

            List<PacSubfileLink> links = null;
            if (item.VersionInfo.AttachmentData?.Length > 0)
            {
                links = new List<PacSubfileLink>();
                foreach (var link in item.VersionInfo.AttachmentData)
                {
                    if (FileMap.ContainsKey(link.SubfileId))
                    {
                        var l = new PacSubfileLink();
                        l.SubfileId = FileMap[link.SubfileId];
                        l.SubfileVersion = link.SubfileVersion;
                        // Subfile link flags are converted to their repository form; the version
                        // string is kept as it is.
                        l.Flags = PACTypeConversions.ToPACType(link.Flags);
                        links.Add(l);
                    }
                }
            }

            string createdId;
            if (!FileMap.ContainsKey(item.FileInfo.Id))
            {
                if (data == null)
                    return;
                createdId = CreateFile(progress, item, data, null);
            }
            else
            {
                createdId = FileMap[item.FileInfo.Id];
                if (data != null) 
                    UpdateFile(progress, item, data);
                // A version whose BinaryVersion differs from its Version reuses older content, so
                // the file is reverted to that content before the version is recorded; latest-only
                // mode skips this.
                if (item.VersionInfo.BinaryVersion != item.VersionInfo.Version && !m_latestVersionOnly)
                {
                    var fileData = PAC.GetFile(createdId);
                    if (new CKVersion(fileData.BinaryVersion) != new CKVersion(item.VersionInfo.BinaryVersion))
                        PAC.RevertToVersion(createdId, item.VersionInfo.BinaryVersion);
                }
            }
            // Records the version on whatever content the file holds at this point.
            PAC.CreateVersion(createdId, item.VersionInfo.Version, fields.ToArray(), links?.ToArray());
        }

        /// <summary>
        /// Writes new content into an already exported file. An unknown file is created from data
        /// instead, or ignored when there is no data. A failed write records an error, empties the
        /// content and marks the file name with the failure suffix.
        /// </summary>
        private void UpdateFile(IProgressStatus progress, ExportItem item, Stream data = null)
        {
            if (!FileMap.ContainsKey(item.FileInfo.Id))
            {
                if (data == null)
                    return;
                CreateFile(progress, item, data, null);
            }
            else
            {
                var createdId = FileMap[item.FileInfo.Id];
                if (data != null)
                {
                    try
                    {
                        PAC.UpdateFile(progress, createdId, data);
                    }
                    catch (Exception e)
                    {
                        string itemName = System.IO.Path.Combine(item.FileInfo.Path, item.FileInfo.Name);
                        if (item.VersionInfo != null)
                            AddError(itemName, ExportReportError.ErrorType.Failed, tr._("Die Version {0} der Datei '{1}' konnte nicht exportiert werden: {2}", new object[] { item.VersionInfo.Version, itemName, e.Message }));
                        else
                            AddError(itemName, ExportReportError.ErrorType.Failed, tr._("Die Datei '{0}' konnte nicht exportiert werden: {1}", new object[] { itemName, e.Message }));

                        using (var emptyData = new MemoryStream())
                        {
                            // Empty content replaces the partial data so the file is not left with
                            // a broken stream.
                            PAC.UpdateFile(progress, createdId, emptyData);
                        }

                        var entry = PAC.GetEntry(createdId);
                        // For a subfile the visible master is renamed instead, because the suffix
                        // is meant to be seen in the folder.
                        if (entry.Type.HasAnyFlag(PacFSEntryType.Subfile))
                            entry = PAC.GetEntry(entry.Parent);

                        var failedName = Path.GetFileNameWithoutExtension(entry.Name);
                        if (!failedName.EndsWith(ExportFailedSuffix))
                        {
                            failedName += ExportFailedSuffix;
                            int attempt = 1;
                            // Sibling names of every entry type are checked so the rename cannot
                            // collide with a folder or link.
                            var siblingNames = new HashSet<string>(PAC.GetEntries(entry.Parent, AllEntryTypes).Select(ee => ee.Name));
                            while (attempt++ < 100)
                            {
                                var newName = failedName + Path.GetExtension(entry.Name);
                                if (!siblingNames.Contains(newName))
                                {
                                    PAC.MoveEntry(entry.Id, null, newName);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the exported copy of a subfile that ended before the current master version; ids
        /// never exported are ignored.
        /// </summary>
        private void DeleteFile(IProgressStatus progress, ExportItem item)
        {
            if (FileMap.ContainsKey(item.FileInfo.Id))
            {
                var createdId = FileMap[item.FileInfo.Id];
                PAC.RemoveFile(createdId, false);
            }
        }

        /// <summary>
        /// Completes a file as the last queued step. Field values come from the held-back current
        /// version when the file is on its last version, else from the file. The "[Original]"
        /// creation, modification, archive and additional-information metadata is added, and
        /// subfile links are built from the file's attachments. The file is then created or
        /// updated, and finally either gets its current version or is reverted to its binary
        /// version and modified.
        /// </summary>
        private void FinishFile(IProgressStatus progress, ExportItem item, Stream data = null)
        {
            List<PacFieldData> fields;
            // The held-back version's fields take precedence only when the file is on its last
            // version and that version carries field data.
            if (item.FileInfo.OnLastVersion && item.VersionInfo != null && item.VersionInfo.FieldData != null)
            {
                fields = item.VersionInfo.FieldData.Where(ff => FieldMap.ContainsKey(ff.FieldId))
                        .Select(ff => new PacFieldData { FieldId = FieldMap[ff.FieldId], Data = ff.Data }).ToList();
            }
            else if (item.FileInfo.FieldData != null)
            {
                fields = item.FileInfo.FieldData.Where(ff => FieldMap.ContainsKey(ff.FieldId))
                        .Select(ff => new PacFieldData { FieldId = FieldMap[ff.FieldId], Data = ff.Data }).ToList();
            }
            else fields = new List<PacFieldData>();

            fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000002"], Data = item.FileInfo.CreatedBy });
            if (!String.IsNullOrWhiteSpace(item.FileInfo.CreatedOnBehalfOf))
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000018"], Data = item.FileInfo.CreatedOnBehalfOf });
            fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000001"], Data = item.FileInfo.Created.ToString("dd.MM.yyyy HH:mm:ss") });
            // Modification metadata is added only when a modification time exists.
            if (item.FileInfo.Modified != null)
            {
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000004"], Data = item.FileInfo.ModifiedBy });
                if (!String.IsNullOrWhiteSpace(item.FileInfo.ModifiedOnBehalfOf))
                    fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000014"], Data = item.FileInfo.ModifiedOnBehalfOf });
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000003"], Data = item.FileInfo.Modified.Value.ToString("dd.MM.yyyy HH:mm:ss") });
            }
            // Archive metadata, including the expiration date, is added only for archived files.
            if (item.FileInfo.Archived != null)
            {
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000006"], Data = item.FileInfo.ArchivedBy });
                if (!String.IsNullOrWhiteSpace(item.FileInfo.ArchivedOnBehalfOf))
                    fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000015"], Data = item.FileInfo.ArchivedOnBehalfOf });
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000005"], Data = item.FileInfo.Archived.Value.ToString("dd.MM.yyyy HH:mm:ss") });
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000011"], Data = item.FileInfo.ExpirationDate.Value.ToString("dd.MM.yyyy HH:mm:ss") });
            }
            if (!String.IsNullOrEmpty(item.FileInfo.AdditionalInformation))
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000017"], Data = item.FileInfo.AdditionalInformation });
            if (item.FileInfo.FieldData != null && item.FileInfo.FieldData.Any(fd => fd.FieldId == "00000000-0000-4000-a000-100000000013"))
                fields.Add(new PacFieldData { FieldId = "00000000-0000-4000-a000-100000000013", Data = item.FileInfo.FieldData.FirstOrDefault(fd => fd.FieldId == "00000000-0000-4000-a000-100000000013").Data });

            List<PacSubfileLink> links = null;
            if (item.FileInfo.AttachmentData?.Length > 0)
            {
                links = new List<PacSubfileLink>();
                foreach (var link in item.FileInfo.AttachmentData)
                {
                    if (FileMap.ContainsKey(link.SubfileId))
                    {
                        var l = new PacSubfileLink();
                        l.SubfileId = FileMap[link.SubfileId];
                        l.SubfileVersion = link.SubfileVersion;
                        l.Flags = PACTypeConversions.ToPACType(link.Flags);
                        links.Add(l);
                    }
                }
            }

            string createdId;
            // Only a newly created file got its fields during creation; an existing one needs them
            // applied at the end.
            var needsSetup = false;
            if (!FileMap.ContainsKey(item.FileInfo.Id))
            {
                if (data == null)
                    return;
                createdId = CreateFile(progress, item, data, fields.ToArray());
                // Links can only be set after creation, so a new file with links is modified right
                // away.
                if (links != null)
                    PAC.ModifyFile(createdId, item.FileInfo.Name, fields.ToArray(), links?.ToArray());
                needsSetup = true;
            }
            else
            {
                createdId = FileMap[item.FileInfo.Id];
                if (data != null)
                    UpdateFile(progress, item, data);
                if (links != null)
                    PAC.ModifyFile(createdId, item.FileInfo.Name, fields.ToArray(), links?.ToArray());
            }

            var fileData = PAC.GetFile(createdId);

            // The version metadata is appended to the same list, so the final version carries both
            // file-level and version-level "[Original]" fields.
            if (item.FileInfo.OnLastVersion && item.VersionInfo != null)
            {
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000008"], Data = item.VersionInfo.CreatedBy });
                if (!String.IsNullOrWhiteSpace(item.VersionInfo.CreatedOnBehalfOf))
                    fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000016"], Data = item.VersionInfo.CreatedOnBehalfOf });
                fields.Add(new PacFieldData { FieldId = FieldMap["00000000-0000-4000-a000-100000000007"], Data = item.VersionInfo.Created.ToString("dd.MM.yyyy HH:mm:ss") });
                // A current version that reuses older content is reverted to that content before
                // the version is recorded.
                if (item.VersionInfo.BinaryVersion != item.VersionInfo.Version)
                {
                    if (new CKVersion(fileData.BinaryVersion) != new CKVersion(item.VersionInfo.BinaryVersion))
                        PAC.RevertToVersion(createdId, item.VersionInfo.BinaryVersion);
                }
                List<PacSubfileLink> vlinks = null;
                if (item.VersionInfo.AttachmentData?.Length > 0)
                {
                    vlinks = new List<PacSubfileLink>();
                    foreach (var link in item.VersionInfo.AttachmentData)
                    {
                        if (FileMap.ContainsKey(link.SubfileId))
                        {
                            var l = new PacSubfileLink();
                            l.SubfileId = FileMap[link.SubfileId];
                            l.SubfileVersion = link.SubfileVersion;
                            l.Flags = PACTypeConversions.ToPACType(link.Flags);
                            vlinks.Add(l);
                        }
                    }
                }
                PAC.CreateVersion(createdId, item.VersionInfo.Version, fields.ToArray(), vlinks?.ToArray());

                if (item.FileInfo.Archived != null)
                {
                    // The expiration date is passed to ArchiveFile; a date already in the past is
                    // replaced by ten seconds from now.
                    var archived = item.FileInfo.ExpirationDate.Value;
                    if (archived < DateTime.Now)
                        archived = DateTime.Now.AddSeconds(10);
                    PAC.ArchiveFile(createdId, archived);
                }
            }
            else if (!needsSetup)
            {
                if (new CKVersion(fileData.BinaryVersion) != new CKVersion(item.FileInfo.BinaryVersion))
                    PAC.RevertToVersion(createdId, item.FileInfo.BinaryVersion);
                PAC.ModifyFile(createdId, item.FileInfo.Name, fields.ToArray(), links?.ToArray());
            }
        }

        #region Variables

        /// <summary>
        /// Appended to the base name of files whose content could not be exported.
        /// </summary>
        private const string ExportFailedSuffix = "_EXPORT_FAILED";
        /// <summary>
        /// Used when collecting sibling names so a rename cannot clash with any kind of entry.
        /// </summary>
        private const PacFSEntryType AllEntryTypes = PacFSEntryType.File | PacFSEntryType.Folder | PacFSEntryType.FileLink | PacFSEntryType.FolderLink;

        private string m_dstFile;
        private string m_password;
        private bool m_latestVersionOnly;
        /// <summary>
        /// Created in Export and disposed at its end, on success and on failure alike.
        /// </summary>
        private PACFile m_pac = null;

        /// <summary>
        /// Every valid version number is rewritten to this value in latest-only mode.
        /// </summary>
        private readonly CKVersion m_latestVersionNumber = new CKVersion(1, 0, 0, 0);

        // NOTE: The key of this dictionary is a DMS ID, not a PAC ID!
        private Dictionary<string, string> m_fieldMap = new Dictionary<string, string>();
        // NOTE: The key of this dictionary is a DMS ID, not a PAC ID!
        private Dictionary<string, string> m_fileMap = new Dictionary<string, string>();
        // NOTE: The key of this dictionary is a DMS ID, not a PAC ID!
        private Dictionary<string, string> m_folderMap = new Dictionary<string, string>();

        /// <summary>
        /// Filled during the folder walk and trimmed by ProcessFileData; its order before sorting
        /// is the order of the walk.
        /// </summary>
        private readonly List<ExportFile> m_fileList = new List<ExportFile>();
        /// <summary>
        /// Resolved by ProcessLinks only after every file and folder has its new id.
        /// </summary>
        private readonly List<Tuple<string, FileSystemEntry>> m_linkList = new List<Tuple<string, FileSystemEntry>>();
        /// <summary>
        /// Ordered action queue built by ProcessFileData. A linked list lets the download callback
        /// remove items from the front as it consumes them.
        /// </summary>
        private readonly LinkedList<ExportItem> m_items = new LinkedList<ExportItem>();

        #endregion
    }
}
