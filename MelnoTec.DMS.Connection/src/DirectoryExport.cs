/*
 * Copies a folder tree from a DMS connection into a new local directory whose name starts with the
 * start timestamp, and writes an export report into it. Export checks that the target does not yet
 * exist, creates it and loads metadata field definitions where the mode needs them. ExportFolder
 * then walks the tree recursively, creating local subdirectories and collecting every file, with
 * its subfiles, into m_files. ExportFiles loads file data, builds the download list for the chosen
 * mode, and writes each received stream through one callback that also adds report entries and
 * .meta.xml files. m_files must be filled before ExportFiles runs, and any failure deletes the
 * whole target directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common;

using System.Text;
using System.Xml;
using System.Data;
using System.Globalization;
using static MelnoTec.Common.tr;
using System.ServiceModel.Security;

namespace MelnoTec.DMS.Connection
{
    public class DirectoryExport : ExportBase
    {
        /// <summary>
        /// Full local target path, fixed in the constructor; ExportFolder also strips it as a
        /// prefix to get relative paths.
        /// </summary>
        string m_ExportDirectory = string.Empty;

        DirectoryExportMode m_ExportMode;
        bool m_VerboseLogging;
        /// <summary>
        /// Keyed by DMS entry id, filled by ExportFolder and pruned in ExportFiles; the download
        /// callback uses key presence to tell main files from subfiles. Add throws on a duplicate
        /// id, and Export then logs the error and aborts.
        /// </summary>
        Dictionary<string, ExportFile> m_files = new Dictionary<string, ExportFile>();
        /// <summary>
        /// Stays null unless the mode is ExportAllVersions or ExportNewestVersionInclMetaData, the
        /// only modes that write metadata files.
        /// </summary>
        Dictionary<string, MetaField> m_Fields;


        /// <summary>
        /// The directory name is the start time as yyyyMMdd_HHmm, then "_MelveVo_" and the
        /// translated word for "Export", combined with basePath by CheckDirectory.
        /// </summary>
        public DirectoryExport(IExportHandler handler, DMSConnection source, string exportRootId, string basePath, DirectoryExportMode exportMode, bool verboseLogging) :
            base(handler, source, exportRootId)
        {
            m_ExportDirectory = CheckDirectory(basePath, m_StartTimeStamp.ToString("yyyyMMdd_HHmm") + "_MelveVo_" + _("Export"));
            m_ExportMode = exportMode;
            m_VerboseLogging = verboseLogging;
        }

        /// <summary>
        /// Refusing an existing target matters because Export deletes the target on failure; a
        /// folder that was already there could otherwise be removed.
        /// </summary>
        protected override bool CheckParameters()
        {
            if (Directory.Exists(m_ExportDirectory))
            {
                LogAndShowError(_("Das Verzeichnis '{0}' existiert bereits.", m_ExportDirectory));
                return false;
            }

            return base.CheckParameters();
        }

        /// <summary>
        /// Returns true only if parameters pass, every step completes without exception and the
        /// user did not cancel; on false, partial output is removed.
        /// </summary>
        public override bool Export(IProgressStatus progress)
        {
            if (!CheckParameters())
                return false;

            bool retVal = true;
            try
            {
                AddMessage(_("Der Export wurde gestartet."));

                // Created before traversal because ExportFolder creates subdirectories inside it
                // and ExportFiles writes files into them.
                Directory.CreateDirectory(m_ExportDirectory);
                AddMessage(_("Das Zielverzeichnis '{0}' wurde erstellt.", m_ExportDirectory));

                using (progress.GetProgressRange(0, 100, _("Exportiere Daten...")))
                {
                    // Field definitions are needed only by CreateMetaDatafile, which runs only in
                    // these two modes.
                    if (m_ExportMode == DirectoryExportMode.ExportAllVersions || m_ExportMode == DirectoryExportMode.ExportNewestVersionInclMetaData)
                    {
                        FileSystemEntry[] fields = m_source.GetChildEntries(null, FileSystemEntryType.Field).Entries;
                        // ToDictionary throws on two fields with the same Id, which aborts the
                        // export through the general catch.
                        m_Fields = m_source.GetFieldData(fields.Select(fse => fse.Id).ToArray()).ToDictionary(mf => mf.Id, mf => mf);
                        AddMessage(_("Die Metadatenfelder wurden ausgelesen."));
                    }

                    progress.Status(2, _("Exportiere Verzeichnisse..."), true);
                
                    // The export root must resolve to exactly one folder entry; a file, a missing
                    // id or several hits reach the throw below and are logged as an export error.
                    FileSystemEntry[] roots = m_source.GetEntries(new[] { m_root });
                    if (roots != null && roots.Length == 1 && roots[0].Type == FileSystemEntryType.Folder)
                    {
                        // erstmal werden die Verzeichnisse erstellt
                        ExportFolder(progress, roots[0], m_ExportDirectory, 2, 20);
                        // ExportFolder counts only the subfolders it recurses into, so the root is
                        // counted here.
                        m_FolderCount++;

                        // Folder traversal uses the progress span 2 to 20, and file loading and
                        // downloading use 21 to 100.
                        using (var sstep = progress.GetProgressRange(21, 100, _("Exportiere Dateien...")))
                        {
                            retVal = ExportFiles(sstep);
                        }
                        // Added whatever ExportFiles returned; the report is saved only when the
                        // overall result is true.
                        m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Exported_Directory, RootFolderPath));
                    }
                    else
                        throw new InvalidDataException(_("Der Export ist nur auf Verzeichnissen erlaubt!"));
                }

                // A cancel flag set after the last check still turns the result false, so a
                // cancelled run leaves no target directory.
                retVal &= !progress.Cancel;
            }
            catch(OperationCanceledException)
            {
                // Cancellation thrown from ExportFolder is not logged as an error; it only makes
                // the result false.
                retVal = false;
            }
            catch (Exception exp)
            {
                LogAndShowError(_("Fehler beim Export"), exp);
                // This also catches the InvalidDataException for a root that is not a folder.
                retVal = false;
            }

            // Deletion errors are swallowed so that ReportResult still runs.
            if (!retVal)
            {
                try
                {
                    // Recursive delete removes everything written so far, including downloaded
                    // files.
                    Directory.Delete(m_ExportDirectory, true);
                }
                catch
                {
                }
            }
            
            ReportResult(retVal, progress);

            // Report speichern
            if (retVal)
            {
                // Mode and target are added only on success, just before the report is written
                // into the export directory.
                m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Export_Mode, (long)m_ExportMode));
                m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Target_Directory, m_ExportDirectory));

                SaveReport(m_ExportDirectory);
            }

            return retVal;
        }

        /// <summary>
        /// Recursively mirrors one DMS folder into currentExportDir. Folders are created at once,
        /// and files are only recorded in m_files for ExportFiles. The progress span
        /// currentMin..currentMax is split evenly over the folder's children; for example, 2..20
        /// with 3 folders and 6 files gives each child 2.0.
        /// </summary>
        private void ExportFolder(IProgressStatus progress, FileSystemEntry folder, string currentExportDir, double currentMin, double currentMax)
        {
            string relativePath;
            bool accessDenied = false;
            // relativePath is the part below the export root, including the leading separator. For
            // the root itself it is empty.
            if (currentExportDir.Length > m_ExportDirectory.Length)
                relativePath = currentExportDir.Substring(m_ExportDirectory.Length);
            else
                relativePath = "";

            try
            {
                progress.Status(currentMin, _("Exportiere Verzeichnis '{0}'...", relativePath), true);
                FolderInfo fi = m_source.GetFolder(folder.Id);
                if (fi != null)
                {
                    // Guarded by an empty RootFolderPath, so on the first visit this receives the
                    // export root's name.
                    if (string.IsNullOrEmpty(RootFolderPath))
                        GetRootFolderPath(folder.Name);

                    // These counts come from FolderInfo and are used only to skip empty folders
                    // and to size the progress steps. The children actually handled are those
                    // listed by GetChildEntries.
                    int count = fi.NumFolders + fi.NumFiles;
                    if (count > 0)
                    {
                        var subProgressRange = (currentMax - currentMin) / count;
                        var childEntries = m_source.GetChildEntries(folder.Id, FileSystemEntryType.Folder | FileSystemEntryType.File);
                        // A denied folder is recorded once in the report and left empty.
                        // accessDenied stops the finally block from also logging it as exported.
                        if (childEntries.PermissionDenied)
                        {
                            // Reported with the DMS-side path built from RootFolderPath, not with
                            // the local path.
                            var dir = Path.Combine(RootFolderPath, relativePath);
                            AddError(dir, ExportReportError.ErrorType.PermissionDenied, _("Der Zugriff auf das Verzeichnis '{0}' wurde verweigert!", dir));
                            accessDenied = true;
                            return;
                        }
                        foreach (FileSystemEntry fse in childEntries.Entries)
                        {
                            // Checked before each child; the exception unwinds all recursion
                            // levels up to Export.
                            if (progress.Cancel)
                                throw new OperationCanceledException();

                            switch (fse.Type)
                            {
                                case FileSystemEntryType.Folder:
                                    // The local directory exists before recursion, so files
                                    // collected inside it have a valid destination when they are
                                    // written later.
                                    string currentDir = Path.Combine(currentExportDir, fse.Name);
                                    Directory.CreateDirectory(currentDir);
                                    // The child gets the span from currentMin to currentMin plus
                                    // one step. currentMin advances only after folder children.
                                    ExportFolder(progress, fse, currentDir, currentMin, currentMin + subProgressRange);
                                    // Counted after recursion returns; a child that throws is not
                                    // counted.
                                    m_FolderCount++;
                                    currentMin += subProgressRange;
                                    break;

                                case FileSystemEntryType.File:
                                    FileSystemEntry[] subfiles = null;
                                    // Subfiles are looked up only when the configuration lacks the
                                    // NO_SUBFILES permission and the entry reports containers. A
                                    // null result, a denial or an empty list all leave subfiles
                                    // null.
                                    if (!m_source.Configuration.HasPermission(DMSConnection.NO_SUBFILES))
                                    {
                                        // prüfen, ob Unterdateien vorhanden sind
                                        if (fse.NumContainers > 0)
                                        {
                                            EntriesResult subfilesResult = m_source.GetChildEntries(fse.Id, FileSystemEntryType.Subfile);
                                            if (subfilesResult != null)
                                            {
                                                if (!subfilesResult.PermissionDenied)
                                                {
                                                    if (subfilesResult.Entries?.Any() == true)
                                                    {
                                                        subfiles = subfilesResult.Entries;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Only the id, destination directory and subfile entries are
                                    // kept here; file data and content are fetched later in bulk.
                                    m_files.Add(fse.Id, new ExportFile(currentExportDir, fse, subfiles));
                                    break;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs also after the permission return or an exception, so verbose logging can
                // report folders whose traversal stopped partway.
                if (m_VerboseLogging && !accessDenied)
                    AddMessage(_("Das Verzeichnis '{0}' wurde exportiert.", Path.Combine(RootFolderPath, relativePath)));
            }
        }

        /// <summary>
        /// Runs after ExportFolder. It loads data for all collected files, builds the mode-specific
        /// download list, downloads through the callback and then reports requests that got no
        /// data. It returns false only when loading data or content fails; per-file problems become
        /// report errors.
        /// </summary>
        private bool ExportFiles(IProgressStatus progress)
        {
            // Nothing to download is a success, so an export of empty folders still keeps its
            // directory.
            if (m_files == null || !m_files.Any())
            {
                AddMessage(_("Keine Dateien gefunden."));
                return true;
            }
            // Same mode test as in Export, so metadata files are only written when m_Fields was
            // loaded.
            bool extendedInfo = m_ExportMode == DirectoryExportMode.ExportAllVersions || m_ExportMode == DirectoryExportMode.ExportNewestVersionInclMetaData;
            ExportFileData infos;

            using (var sstep = progress.GetProgressRange(0, 10, _("Lade Metadaten...")))
            {
                // A failure here aborts the export, and Export deletes the target directory.
                if (!LoadFileData(sstep, m_files.Values, extendedInfo, extendedInfo, out infos))
                    return false;
            }

            // Returns only attachments that are not deleted, have loaded file data and are flagged
            // as PDF, e-invoice preview or e-invoice validation. A null array yields an empty
            // sequence.
            IEnumerable<GroupData> GetGroupData(GroupData[] attachments)
            {
                if (attachments == null)
                    return Array.Empty<GroupData>();

                return attachments
                    .Where(ad => !ad.Deleted.HasValue && infos.HasFileInfo(ad.SubfileId))
                    .Where(ad => ad.Flags.HasFlag(SubfileFlags.PdfDocument) || ad.Flags.HasFlag(SubfileFlags.EInvoicePreview) || ad.Flags.HasFlag(SubfileFlags.EInvoiceValidation));
            }

            #region DOWNLOAD der Typen ermitteln

            List<DownloadElement> downloads = new List<DownloadElement>();
            // Iterates a snapshot because entries are removed from m_files inside the loop.
            foreach (var file in m_files.Values.ToArray())
            {

                // Prüfen, ob für die Datei Infos vorhanden sind
                string currentFilePath = Path.Combine(file.Destination, file.Entry.Name);
                // The removed file is no longer in m_files, so a download for its id would be
                // treated as a subfile in the callback.
                if (!infos.HasFileInfo(file.Entry.Id))
                {
                    AddError(currentFilePath, ExportReportError.ErrorType.MissingMetadata, _("Die Datei '{0}' konnte nicht exportiert werden!", currentFilePath));
                    m_files.Remove(file.Entry.Id);
                    continue;
                }

                FileDataInfo fileDatInfo = infos.FileInfo(file.Entry.Id);
                // From here on the DMS path and name from the loaded data label errors.
                currentFilePath = Path.Combine(fileDatInfo.Path, fileDatInfo.Name);
                
                if (fileDatInfo.AccessDenied)
                {
                    AddError(currentFilePath, ExportReportError.ErrorType.PermissionDenied, _("Der Zugriff auf die Datei '{0}' wurde verweigert!", currentFilePath));
                    m_files.Remove(file.Entry.Id);
                    continue;
                }

                // Unterdateien prüfen
                foreach (var subFile in file.SubEntries)
                {
                    // Subfile checks only add report errors; the parent file is queued for
                    // download either way.
                    var subFileSource = Path.Combine(currentFilePath, subFile.Name);
                    // Prüfen, ob für die Unterdatei Infos vorhanden sind
                    if (!infos.HasFileInfo(subFile.Id))
                    {
                        AddError(subFileSource, ExportReportError.ErrorType.MissingMetadata, _("Dateimetadaten für Unterdatei '{0}' ({1}) konnten nicht abgerufen werden.", subFile.Name, subFile.Id));
                        continue;
                    }
                    FileDataInfo subFileDataInfo = infos.FileInfo(subFile.Id);
                    // A subfile with no children but a non-zero MaxVersion should have versions
                    // but lists none, so its version data is incomplete.
                    if (subFile.NumChildren == 0 && !new CKVersion(subFileDataInfo.MaxVersion).IsZero)
                    {
                        AddError(subFileSource, ExportReportError.ErrorType.MissingVersionData, _("Unvollständige Versionsinformationen für Datei '{0}' ({1}).", subFileDataInfo.Name, subFileDataInfo.Id));
                        continue;
                    }
                    else if (subFile.NumChildren > 0)
                    {
                        // Complete only if exactly NumChildren versions were loaded; missing
                        // version data compares null with the count and is reported.
                        if ((infos.Versions(subFile.Id)?.Length) == subFile.NumChildren)
                            continue;

                        AddError(subFileSource, ExportReportError.ErrorType.MissingVersionData, _("Unvollständige Versionsinformationen für Datei '{0}' ({1}).", subFileDataInfo.Name, subFileDataInfo.Id));
                    }
                }


                // Each DownloadElement with Version null requests the current content, and one
                // with a version string requests that version.
                switch (m_ExportMode)
                {
                    case DirectoryExportMode.ExportAllVersions:
                        // One entry is queued per version that owns its binary. Versions that
                        // reuse another version's binary get only a metadata file, written in the
                        // callback.
                        var versionInfos = infos.Versions(fileDatInfo.Id);
                        // download the current version only if there are no versions: e.g. the current version contains no content
                        if (versionInfos.Length == 0 || !fileDatInfo.OnLastVersion && !string.Equals(fileDatInfo.BinaryVersion, versionInfos.Last().BinaryVersion))
                        {
                            downloads.Add(new DownloadElement
                            {
                                Element = new DMSConnection.MultiDownloadElement { FileId = fileDatInfo.Id, Version = null, Hash = fileDatInfo.Hash.FromHexString() },
                                Size = fileDatInfo.Size,
                                ErrorName = Path.Combine(fileDatInfo.Path, fileDatInfo.Name),
                                Path = fileDatInfo.Path
                            });
                        }

                        // get all files of the current version
                        foreach (var att in GetGroupData(fileDatInfo.AttachmentData).Where(ad => ad.Flags.HasFlag(SubfileFlags.SyncedToWorkingCopy)))
                        {
                            // Working-copy attachments are fetched only when both the subfile's
                            // binary version and the referenced subfile version are zero, meaning
                            // they are not part of any version.
                            var attachmentFile = infos.FileInfo(att.SubfileId);
                            if (new CKVersion(attachmentFile.BinaryVersion).IsZero && new CKVersion(att.SubfileVersion).IsZero)
                            {
                                downloads.Add(new DownloadElement
                                {
                                    Element = new DMSConnection.MultiDownloadElement { FileId = att.SubfileId, Version = null, Hash = attachmentFile.Hash.FromHexString() },
                                    Size = attachmentFile.Size,
                                    ErrorName = Path.Combine(fileDatInfo.Path, fileDatInfo.Name),
                                    Path = fileDatInfo.Path
                                });
                            }
                        }

                        // add all versions to list
                        foreach (var vi in versionInfos.Where(vi => string.Equals(vi.Version, vi.BinaryVersion)))
                        {
                            // Version equal to BinaryVersion marks a version that carries its own
                            // content.
                            downloads.Add(new DownloadElement
                            {                                    
                                Element = new DMSConnection.MultiDownloadElement { FileId = fileDatInfo.Id, Version = vi.Version, Hash = vi.Hash.FromHexString() },
                                Size = fileDatInfo.Size,
                                ErrorName = Path.Combine(fileDatInfo.Path, fileDatInfo.Name),
                                Path = fileDatInfo.Path
                            });
                        }
                           
                        // get all files of all versions
                        foreach (var vi in versionInfos)
                        {
                            // Attachments of each version are matched to the subfile version they
                            // reference. They are fetched only if that subfile version owns its
                            // binary, so shared binaries are not downloaded twice.
                            foreach (var att in GetGroupData(vi.AttachmentData))
                            {
                                var subAtt = infos.Versions(att.SubfileId).FirstOrDefault(ssvi => string.Equals(ssvi.Version, att.SubfileVersion));
                                if (subAtt != null && string.Equals(subAtt.Version, subAtt.BinaryVersion))
                                {
                                    downloads.Add(new DownloadElement
                                    {
                                        Element = new DMSConnection.MultiDownloadElement { FileId = att.SubfileId, Version = att.SubfileVersion, Hash = subAtt.Hash.FromHexString() },
                                        Size = subAtt.Size,
                                        ErrorName = Path.Combine(fileDatInfo.Path, fileDatInfo.Name),
                                        Path = fileDatInfo.Path
                                    });
                                }
                            }
                        }
                        break;


                    // These modes queue the same downloads; they differ only in whether metadata
                    // files are written (extendedInfo).
                    case DirectoryExportMode.ExportNewestVersionInclMetaData:
                    case DirectoryExportMode.OnlyCurrentVersion:
                        // download the current version
                        downloads.Add(new DownloadElement
                        {
                            Element = new DMSConnection.MultiDownloadElement { FileId = fileDatInfo.Id, Version = null, Hash = fileDatInfo.Hash.FromHexString() },
                            Size = fileDatInfo.Size,
                            ErrorName = Path.Combine(fileDatInfo.Path, fileDatInfo.Name),
                            Path = fileDatInfo.Path
                        });

                        // get all files of the last version
                        if (fileDatInfo.OnLastVersion)
                        {
                            // On the last version, the attachments stored with that version are
                            // used. LastOrDefault on an empty list gives null, which GetGroupData
                            // turns into no attachments.
                            foreach (var att in GetGroupData(infos.Versions(fileDatInfo.Id).LastOrDefault()?.AttachmentData))
                            {
                                VersionInfo subAtt = infos.Versions(att.SubfileId).FirstOrDefault(ssvi => string.Equals(ssvi.Version, att.SubfileVersion));
                                if (subAtt != null)
                                {
                                    downloads.Add(new DownloadElement
                                    {
                                        Element = new DMSConnection.MultiDownloadElement { FileId = att.SubfileId, Version = att.SubfileVersion, Hash = subAtt.Hash.FromHexString() },
                                        Size = subAtt.Size,
                                        ErrorName = Path.Combine(fileDatInfo.Path, fileDatInfo.Name),
                                        Path = fileDatInfo.Path
                                    });
                                }
                            }
                        }
                        else
                        {
                            // get all files
                            foreach (var att in GetGroupData(fileDatInfo.AttachmentData).Where(ad => ad.Flags.HasFlag(SubfileFlags.SyncedToWorkingCopy)))
                            {
                                // Off the last version, the attachments synced to the working copy
                                // are fetched in their current state (Version null).
                                var attachmentFile = infos.FileInfo(att.SubfileId);
                                downloads.Add(new DownloadElement
                                {
                                    Element = new DMSConnection.MultiDownloadElement { FileId = att.SubfileId, Version = null, Hash = attachmentFile.Hash.FromHexString() },
                                    Size = attachmentFile.Size,
                                    ErrorName = Path.Combine(fileDatInfo.Path, fileDatInfo.Name),
                                    Path = fileDatInfo.Path
                                });
                            }
                        }
                        break;
                }
            }

            #endregion


            #region DOWNLOAD aller Dateien
            // Holds each element id the callback accepted; it is compared with the download list
            // once the downloads finish.
            List<DMSConnection.MultiDownloadElement> received = new List<DMSConnection.MultiDownloadElement>();
            // Passed to LoadFileContent and called with an element id and its content stream. Main
            // files are recognised by their key in m_files; any other id is treated as a subfile
            // of a known parent.
            var handler = new DMSConnection.MultiFileDownloadDelegate((id, stream) =>
            {
                FileDataInfo fileDataOfSubfile = null;
                bool downloadingSubfile = false;
                // ist es die Downloadanfrage für eine normale Datei oder für eine Unterdatei
                if (!m_files.ContainsKey(id.FileId))
                {
                    // ParentInfo returning null means the id belongs neither to a collected file
                    // nor to a known subfile.
                    fileDataOfSubfile = infos.ParentInfo(id.FileId);
                    if (fileDataOfSubfile == null)
                    {
                        AddError(id.FileId, ExportReportError.ErrorType.UnrequestedFileDownload, _("Download für nicht angeforderten Typ erhalten ({0}).", id.FileId));
                        return;
                    }

                    downloadingSubfile = true;
                }

                if(!infos.HasFileInfo(id.FileId))
                {
                    AddError(id.FileId, ExportReportError.ErrorType.UnknownFileDownload, _("Keine Daten zu empfangenem Download hinterlegt ({0}).", id.FileId));
                    return;
                }
                FileDataInfo info = infos.FileInfo(id.FileId);
                VersionInfo vi = null;
                // Dateien, die als Version angefordert wurden prüfen
                if (!string.IsNullOrWhiteSpace(id.Version))
                {
                    // The version is matched by exact string against the loaded versions of the
                    // same id.
                    vi = infos.Versions(id.FileId)?.FirstOrDefault(v => string.Equals(v.Version, id.Version));
                    if (vi == null)
                    {
                        AddError(id.FileId + "(" + id.Version + ")", ExportReportError.ErrorType.UnrequestedFileDownload, _("Download für nicht angeforderten Typ erhalten ({0}.{1}).", id.FileId, id.Version));
                        return;
                    }
                }
                // Recorded before writing, so a failed write is reported as Failed and not also as
                // a missing download.
                received.Add(id);
                // if no version info exist but the last version is present on working copy the last version info is used!
                if (vi == null && !new CKVersion(info.MaxVersion).IsZero && info.OnLastVersion)
                    vi = infos.Versions(id.FileId)?.LastOrDefault();


                // write file to disc
                string localPath = string.Empty;
                string exportedFileName = string.Empty;
                try
                {
                    if (downloadingSubfile)
                    {
                        // A subfile is named after its parent without extension, then the version
                        // and a type suffix. For a version shown as 2.1 and parent "Rechnung.xml",
                        // a PDF subfile named "a.pdf" becomes "Rechnung-2-1.pdf", and a preview
                        // becomes "Rechnung-2-1-visualisation.pdf".
                        exportedFileName = Path.GetFileNameWithoutExtension(fileDataOfSubfile.Name);

                        if (!new CKVersion(id.Version).IsZero)
                            exportedFileName += "-" + new CKVersion(id.Version).ToString(1, m_source.Configuration.DisplayedVersionFields).Replace(".", "-");

                        // Checked in this order, so a subfile with several of these flags is named
                        // by the first that matches.
                        SubfileFlags subfileType = infos.SubfileType(id.FileId);

                        if (subfileType.HasFlag(SubfileFlags.PdfDocument))
                            exportedFileName += Path.GetExtension(info.Name);
                        else if (subfileType.HasFlag(SubfileFlags.EInvoicePreview))
                            exportedFileName += "-visualisation" + Path.GetExtension(info.Name);
                        else if (subfileType.HasFlag(SubfileFlags.EInvoiceValidation))
                            exportedFileName += "-validation" + Path.GetExtension(info.Name);
                        else
                            exportedFileName += "-" + info.Name;

                    }
                    else
                    {
                        // Versioned main files get the version before the extension; for example,
                        // "Plan.dwg" with version 3 shown as "3" becomes "Plan-3.dwg".
                        exportedFileName = info.Name;
                        if (!string.IsNullOrWhiteSpace(id.Version))
                        {
                            var versionAddition = new CKVersion(id.Version).ToString(1, m_source.Configuration.DisplayedVersionFields).Replace(".", "-");
                            exportedFileName = Path.GetFileNameWithoutExtension(exportedFileName) + "-" + versionAddition + Path.GetExtension(exportedFileName);
                        }
                    }

                    // Subfiles go into their parent's directory. If the parent was removed from
                    // m_files, the lookup throws and the catch reports a failed file.
                    var currentFile = m_files[downloadingSubfile ? fileDataOfSubfile.Id : info.Id];
                    localPath = CheckFileName(currentFile.Destination, exportedFileName);

                    // FileMode.Create truncates any existing file at localPath.
                    using (FileStream fs = new FileStream(localPath, FileMode.Create))
                    {
                        stream.CopyTo(fs);
                    }
                }
                catch (Exception e)
                {
                    // The error label is the file id plus the local path if known, otherwise plus
                    // the version.
                    var relativeFilePath = id.FileId;
                    if (!string.IsNullOrWhiteSpace(localPath))
                        relativeFilePath += " (" + localPath + ")";
                    else if (!string.IsNullOrWhiteSpace(id.Version))
                        relativeFilePath += " (" + id.Version + ")";

                    AddError(relativeFilePath, ExportReportError.ErrorType.Failed, _("Die Datei '{0}' konnte nicht exportiert werden: {1}", exportedFileName, e.Message));
                    // A partly written file is deleted, and an empty marker takes its place;
                    // "Plan-3.dwg" becomes "Plan-3_EXPORT_FAILED.dwg". Both steps ignore their own
                    // errors.
                    if (!string.IsNullOrWhiteSpace(localPath))
                    {
                        try
                        {
                            File.Delete(localPath);
                        }
                        catch { }

                        try
                        {
                            File.AppendAllText(Path.Combine(Path.GetDirectoryName(localPath), Path.GetFileNameWithoutExtension(localPath) + "_EXPORT_FAILED" + Path.GetExtension(localPath)), "");
                        }
                        catch { }
                    }
                    // A failed write adds no report entry, no file count and no metadata file.
                    return;
                }
                // add exported file to report
                ExportReportFile reportFile = new ExportReportFile(info, vi);
                reportFile.LocalPathOfBinaryData = localPath;


                m_Report.Append(reportFile);

                m_FileCount++;

                // Only main files get metadata files. The version appears in the metadata file
                // name only when the download was requested as a version, even if vi was filled
                // from the last version above.
                if (extendedInfo && !downloadingSubfile)
                {
                    CreateMetaDatafile(reportFile, info, vi, !string.IsNullOrWhiteSpace(id.Version));
                }

                // add metadata files for all other versions that share the same binary data
                if (vi != null && m_ExportMode == DirectoryExportMode.ExportAllVersions && !downloadingSubfile)
                {
                    // Versions without their own binary get a metadata file that points to the
                    // binary already written for the version they share it with.
                    foreach (var otherVersion in infos.Versions(info.Id).Where(v => !string.Equals(v.Version, vi.Version) && string.Equals(v.BinaryVersion, vi.BinaryVersion)))
                    {
                        var otherReportFile = new ExportReportFile(info, otherVersion);
                        otherReportFile.LocalPathOfBinaryData = reportFile.LocalPathOfBinaryData;
                        CreateMetaDatafile(otherReportFile, info, otherVersion, true);
                    }
                }


                if (m_VerboseLogging)
                {
                    var currentFileRelativePath = Path.Combine(info.Path, info.Name);
                    // Logged once per file: for downloads without version data, or for the version
                    // equal to MaxVersion while the working copy is on its last version.
                    if (vi == null || (info.OnLastVersion && string.Equals(vi.Version, info.MaxVersion)))
                        AddMessage(_("Die Datei '{0}' wurde exportiert.", currentFileRelativePath));
                }
            });

             
            using (var sstep = progress.GetProgressRange(11, 100, _("Exportiere Dateiinhalte...")))
            {
                // A failure here returns false right away and skips the missing-download check;
                // Export then deletes the target.
                if (!LoadFileContent(sstep, downloads.ToArray(), handler))
                    return false;
            }
            #endregion

            // prüfen, ob alle angeforderten Dateien empfangen wurden
            foreach (var d in downloads)
            {
                // Each request consumes one matching received entry, so requests for which the
                // callback never accepted data are reported as missing.
                var id = d.Element;
                if (!received.Remove(id))
                {
                    // Labels the error with the DMS path and name of the requested id, which for a
                    // subfile are its own.
                    var inf = infos.FileInfo(id.FileId);
                    if (id.Version != null)
                        AddError(Path.Combine(inf.Path, inf.Name) + " (" + id.Version + ")", ExportReportError.ErrorType.MissingFileDownload, _("Daten für Version '{0}' der Datei '{1}' ({2}) nicht erhalten.", id.Version, Path.Combine(inf.Path, inf.Name), inf.Id));
                    else
                        AddError(Path.Combine(inf.Path, inf.Name), ExportReportError.ErrorType.MissingFileDownload, _("Daten der Datei '{0}' ({1}) nicht erhalten.", Path.Combine(inf.Path, inf.Name), inf.Id));
                }
            }

            // Returns true even when per-file errors were recorded; those reach the report through
            // AddError.
            return true;
        }

        /// <summary>
        /// Writes "&lt;name&gt;.meta.xml" next to the exported binary, with file data, optional
        /// version data and the known field values. It then records its path and an MD5 hex hash in
        /// the report entry. For "Plan.dwg" at version 3 with includeVersionInfo set, the file is
        /// "Plan-3.dwg.meta.xml".
        /// </summary>
        private void CreateMetaDatafile(ExportReportFile exportReportFile, FileDataInfo fileDataInfo, VersionInfo versionInfo, bool includeVersionInfo)
        {
            if (fileDataInfo != null)
            {
                var xmlMetaDataFile = new XmlMetaDataFile(Path.GetFileName(exportReportFile.LocalPathOfBinaryData), fileDataInfo, versionInfo);

                // Field values come from the version when one is given, otherwise from the current
                // file data.
                var fieldDataSource = versionInfo != null ? versionInfo.FieldData : fileDataInfo.FieldData;
                foreach (FieldData fd in fieldDataSource)
                {
                    MetaField field;
                    // Values whose field id is not among the loaded definitions are left out of
                    // the file.
                    if (m_Fields.TryGetValue(fd.FieldId, out field))
                    {
                        xmlMetaDataFile.AppendMetaData(field, fd);
                    }
                }
                string metaFileName;
                if (versionInfo == null || !includeVersionInfo)
                {
                    metaFileName = fileDataInfo.Name;
                }
                else
                {
                    var version = new CKVersion(versionInfo.Version);
                    metaFileName = Path.GetFileNameWithoutExtension(fileDataInfo.Name) + "-" + version.ToString(1, m_source.Configuration.DisplayedVersionFields).Replace(".", "-") + Path.GetExtension(fileDataInfo.Name);
                }
                // Placed in the directory of the binary, so a subfile's directory rules also apply
                // to the metadata.
                string fullMetaFileName = CheckFileName(Path.GetDirectoryName(exportReportFile.LocalPathOfBinaryData), metaFileName + ".meta.xml");
                xmlMetaDataFile.Save(fullMetaFileName);
                // The hash is taken over the text as read back in UTF-8, not over the raw file
                // bytes.
                var metaFileText = File.ReadAllText(fullMetaFileName, Encoding.UTF8);
                exportReportFile.MetaFilePath = fullMetaFileName;
                exportReportFile.MetaFileHash = Hash.CalculateHash(metaFileText, HashType.Md5, Encoding.UTF8).ToHexString();
            }
        }

        /// <summary>
        /// Builds one XML document: a DocumentDescription root with FileInfos, then VersionInfos
        /// when a version is given, then MetaDataFields when at least one value is appended.
        /// </summary>
        class XmlMetaDataFile
        {
            private XmlDocument m_Document = new XmlDocument();
            /// <summary>
            /// Created on the first AppendMetaData call, so documents without field values have no
            /// MetaDataFields element.
            /// </summary>
            private XmlElement m_MetaDatasNode;

            /// <summary>
            /// Size, BinaryVersion and Hash come from the version when given, so they describe the
            /// exported binary; all other file details come from the current file data.
            /// </summary>
            public XmlMetaDataFile(string exportedFileName, FileDataInfo fileDataInfo, VersionInfo versionInfo)
            {
                m_Document.AppendChild(m_Document.CreateXmlDeclaration("1.0", "UTF-8", null));
                m_Document.AppendChild(m_Document.CreateElement("DocumentDescription"));

                XmlElement tableNode = m_Document.CreateElement("FileInfos");
                m_Document.DocumentElement.AppendChild(tableNode);

                AppendInfo(tableNode, "FileName", fileDataInfo.Name);
                AppendInfo(tableNode, "ExportedToFile", exportedFileName);
                AppendInfo(tableNode, "Id", fileDataInfo.Id);
                AppendInfo(tableNode, "Size", versionInfo != null ? versionInfo.Size : fileDataInfo.Size);
                AppendInfo(tableNode, "Created", fileDataInfo.Created);
                AppendInfo(tableNode, "CreatedBy", fileDataInfo.CreatedBy);
                AppendInfo(tableNode, "CreatedOnBehalfOf", fileDataInfo.CreatedOnBehalfOf);
                AppendInfo(tableNode, "Modified", fileDataInfo.Modified);
                AppendInfo(tableNode, "ModifiedBy", fileDataInfo.ModifiedBy);
                AppendInfo(tableNode, "ModifiedOnBehalfOf", fileDataInfo.ModifiedOnBehalfOf);
                AppendInfo(tableNode, "Archived", fileDataInfo.Archived);
                AppendInfo(tableNode, "ArchivedBy", fileDataInfo.ArchivedBy);
                AppendInfo(tableNode, "ArchivedOnBehalfOf", fileDataInfo.ArchivedOnBehalfOf);
                AppendInfo(tableNode, "ExpirationDate", fileDataInfo.ExpirationDate);
                AppendInfo(tableNode, "MaxVersion", fileDataInfo.MaxVersion);
                AppendInfo(tableNode, "BinaryVersion", versionInfo != null ? versionInfo.BinaryVersion : fileDataInfo.BinaryVersion);
                AppendInfo(tableNode, "AdditionalInformation", fileDataInfo.AdditionalInformation);
                AppendInfo(tableNode, "Hash", versionInfo != null ? versionInfo.Hash : fileDataInfo.Hash);


                // The Versioned entries take the version's creation data, so they show who created
                // that version and when.
                if (versionInfo != null)
                {
                    XmlElement versionNode = m_Document.CreateElement("VersionInfos");
                    m_Document.DocumentElement.AppendChild(versionNode);

                    AppendInfo(versionNode, "Version", versionInfo.Version);
                    AppendInfo(versionNode, "Versioned", versionInfo.Created);
                    AppendInfo(versionNode, "VersionedBy", versionInfo.CreatedBy);
                    AppendInfo(versionNode, "VersionedOnBehalfOf", versionInfo.CreatedOnBehalfOf);
                }
            }

            /// <summary>
            /// Adds one MetaDataField element with Name and Value attributes, in the order the
            /// callers supply them.
            /// </summary>
            internal void AppendMetaData(MetaField metaField, FieldData fieldData)
            {
                if (m_MetaDatasNode == null)
                {
                    m_MetaDatasNode = m_Document.CreateElement("MetaDataFields");
                    m_Document.DocumentElement.AppendChild(m_MetaDatasNode);
                }
                
                XmlElement metaDataNode = m_Document.CreateElement("MetaDataField");

                AppendAttribute(metaDataNode, "Name", metaField.Name);
                AppendAttribute(metaDataNode, "Value", fieldData.Data); 

                m_MetaDatasNode.AppendChild(metaDataNode);
            }

            private void AppendAttribute(XmlElement parentNode, string name, string value)
            {
                XmlAttribute attribute = m_Document.CreateAttribute(name);

                attribute.Value = value;
                parentNode.Attributes.Append(attribute);
            }

            /// <summary>
            /// The element is added even for a null value, so every FileInfos tag is always
            /// present, possibly empty.
            /// </summary>
            private void AppendInfo(XmlElement parentNode, string name, string value)
            {
                XmlElement newNode = m_Document.CreateElement(name);
                parentNode.AppendChild(newNode);

                if (value != null)
                    newNode.InnerText = value;
            }

            /// <summary>
            /// Dates are written culture-independently as yyyyMMdd_HHmmss, with an underscore
            /// between date and time; null gives an empty element.
            /// </summary>
            private void AppendInfo(XmlElement parentNode, string name, DateTime? value)
            {
                if (value == null)
                    AppendInfo(parentNode, name, (string)null);
                else
                    AppendInfo(parentNode, name, ((DateTime)value).ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// Numbers are written with the invariant culture, so the output does not depend on the
            /// machine's locale.
            /// </summary>
            private void AppendInfo(XmlElement parentNode, string name, long value)
            {
                AppendInfo(parentNode, name, value.ToString(CultureInfo.InvariantCulture));
            }

            /// <summary>
            /// The XML declaration set in the constructor names UTF-8, which CreateMetaDatafile
            /// relies on when it reads the file back to hash it.
            /// </summary>
            internal void Save(string fullFileName)
            {
                m_Document.Save(fullFileName);
            }
        }
    }
}
