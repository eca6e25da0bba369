/*
 * Exports content from a DMS connection. The constructor starts an ExportReport with the server,
 * user, machine and start time. Subclasses implement Export. They can use CheckParameters to check
 * the connection and permission, LoadFileData to fetch file and version metadata in batches into
 * an ExportFileData lookup, and LoadFileContent to download contents in size-bounded batches.
 * Messages and errors go both to the IExportHandler and to the report. m_errorCount, m_FileCount
 * and m_FolderCount feed GetSuccessMessage, ReportResult and SaveReport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using Strings = MelnoTec.Common;

namespace MelnoTec.DMS.Connection
{
    public abstract class ExportBase
    {
        /// <summary>
        /// Number of ids per GetFiles request, and the target number of versions per GetVersions
        /// request in LoadFileData.
        /// </summary>
        private const int NumItemsPerFetch = 500;
        /// <summary>
        /// Lower batch bound in LoadFileContent, 4 MiB: a batch is not cut off before it holds more
        /// than this.
        /// </summary>
        private const int MinDownloadSize = 4 * 1024 * 1024;
        /// <summary>
        /// Upper batch bound, 32 × 4 MiB = 128 MiB; a single larger item still forms a batch by
        /// itself.
        /// </summary>
        private const int MaxDownloadSize = 32 * MinDownloadSize;
        /// <summary>
        /// Replaces a null Version when building the "FileId@Version" keys of LoadFileContent, so
        /// unversioned elements still get a key.
        /// </summary>
        private const string DefaultVersion = "000.000.000.000";
        /// <summary>
        /// When m_root equals this id, GetRootFolderPath makes no folder lookup and keeps the path
        /// "\\".
        /// </summary>
        private const string RootFolderGUID = "00000000-0000-4000-a000-000000000000";

        protected DMSConnection m_source;
        protected string m_root;
        protected ExportReport m_Report;
        protected DateTime m_StartTimeStamp;
        protected UInt32 m_FileCount;
        protected UInt32 m_FolderCount;
        /// <summary>
        /// Incremented by AddError; any non-zero value adds the error note in GetSuccessMessage.
        /// </summary>
        protected UInt32 m_errorCount;

        private IExportHandler m_ExportHandler;

        public abstract bool Export(MelnoTec.Common.IProgressStatus progress);

        /// <summary>
        /// Set only by GetRootFolderPath; it stays null until that method runs.
        /// </summary>
        internal string RootFolderPath { get; private set; }

        public ExportBase(IExportHandler handler, DMSConnection source, string exportRootId)
        {
            m_ExportHandler = handler;
            m_source = source;
            m_root = exportRootId;
            // The start time is written to the report and later names the report file in
            // SaveReport.
            m_StartTimeStamp = DateTime.Now;
            m_Report = new ExportReport();
            m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Server, m_source.Uri));
            m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Server_Id, m_source.ServerUserId));
            m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.User, m_source.UserDisplayName));
            m_Report.Append(new ExportReportParameter(ExportReport.ExportReportTexts.Machine, Environment.MachineName));
            m_Report.Append(new ExportReportResult(ExportReport.ExportReportTexts.Export_Started, m_StartTimeStamp));
        }

        /// <summary>
        /// Builds the summary with singular or plural forms from the file and folder counters. An
        /// error notice pointing to the log file is appended when at least one error was counted.
        /// </summary>
        public string GetSuccessMessage()
        {
            string msg = Strings.tr.C_("Es wurden x Dateien und y Verzeichnisse exportiert",
                                       "Es wurden {0} und {1} exportiert.",
                                       Strings.tr.P_("{0} Datei", "{0} Dateien", m_FileCount, m_FileCount),
                                       Strings.tr.P_("{0} Verzeichnis", "{0} Verzeichnisse", m_FolderCount, m_FolderCount));
            if (m_errorCount > 0)
                msg += Strings.tr._("\nBeim Export sind Fehler aufgetreten. Details finden Sie in der Protokolldatei.");
            return msg;
        }

        /// <summary>
        /// Checks the connection before the permission, so a closed connection reports only the
        /// first error. Each failure is logged, shown and added to the report before returning
        /// false.
        /// </summary>
        protected virtual bool CheckParameters()
        {
            // Make sure our connection is open and the data export function is allowed
            if (!m_source.Connected) {
                LogAndShowError(Strings.tr._("Export nur bei offener Verbindung möglich. Der Vorgang wird abgebrochen."));
                return false;
            }

            if (!m_source.Configuration.HasPermission("data_export")) {
                LogAndShowError(Strings.tr._("Export nicht möglich oder nicht erlaubt. Der Vorgang wird abgebrochen."));
                return false;
            }

            return true;
        }

        #region Load file metadata and data

        /// <summary>
        /// One requested export item with its target path. A null subentries argument becomes an
        /// empty list; otherwise the given entries are copied into a new list.
        /// </summary>
        internal class ExportFile
        {
            public ExportFile(string dest, Types.FileSystemEntry entry, IEnumerable<Types.FileSystemEntry> subentries = null)
            {
                Destination = dest;
                Entry = entry;
                SubEntries = subentries != null ? new List<Types.FileSystemEntry>(subentries) : new List<Types.FileSystemEntry>();
            }

            public string Destination { get; }
            public Types.FileSystemEntry Entry { get; }
            public List<Types.FileSystemEntry> SubEntries { get; }
        }

        /// <summary>
        /// Lookup built by LoadFileData. It maps a file id to its metadata and ordered versions,
        /// and maps each attachment's SubfileId to the FileId named in that attachment. The two Add
        /// overloads can arrive in any order; each keeps the half stored by the other.
        /// </summary>
        internal class ExportFileData
        {
            public void Add(Types.FileDataInfo fdi)
            {
                // An existing version array is kept; a new entry starts with an empty array, so
                // Versions never returns null for ids added here.
                if (m_fileData.TryGetValue(fdi.Id, out var tuple))
                    m_fileData[fdi.Id] = new Tuple<Types.FileDataInfo, Types.VersionInfo[]>(fdi, tuple?.Item2);
                else
                    m_fileData[fdi.Id] = new Tuple<Types.FileDataInfo, Types.VersionInfo[]>(fdi, Array.Empty<Types.VersionInfo>());
                // The first parent recorded for a subfile id wins; later attachments with the same
                // SubfileId are ignored.
                if (fdi.AttachmentData?.Any() ?? false)
                    foreach (var att in fdi.AttachmentData)
                        if (!m_subEntryMap.ContainsKey(att.SubfileId))
                            m_subEntryMap.Add(att.SubfileId, att.FileId);
            }

            /// <summary>
            /// Expects a non-empty array whose elements all share one Id: First throws on an empty
            /// array, and mixed ids raise ArgumentException. The versions replace any stored array,
            /// and stored metadata is kept.
            /// </summary>
            public void Add(Types.VersionInfo[] vi)
            {
                var fileId = vi.First().Id;
                if (vi.Any(v => !string.Equals(fileId, v.Id)))
                    throw new ArgumentException();

                // An entry created here has null metadata, so FileInfo, HasFileInfo and ParentInfo
                // treat that id as having no file info.
                if (m_fileData.TryGetValue(fileId, out var tuple))
                    m_fileData[fileId] = new Tuple<Types.FileDataInfo, Types.VersionInfo[]>(tuple?.Item1, vi);
                else
                    m_fileData[fileId] = new Tuple<Types.FileDataInfo, Types.VersionInfo[]>(null, vi);
                foreach (var v in vi)
                    if (v.AttachmentData?.Any() ?? false)
                        foreach (var att in v.AttachmentData)
                            if (!m_subEntryMap.ContainsKey(att.SubfileId))
                                m_subEntryMap.Add(att.SubfileId, att.FileId);
            }

            public bool HasFileInfo(string id)
            {
                return FileInfo(id) != null;
            }

            public bool HasVersions(string id)
            {
                var v = Versions(id);
                if (v == null)
                    return false;
                return v.Any();
            }

            public Types.FileDataInfo FileInfo(string id)
            {
                if (m_fileData.TryGetValue(id, out var Value))
                    return Value.Item1;
                return null;
            }

            /// <summary>
            /// Unknown ids give an empty array, not null.
            /// </summary>
            public Types.VersionInfo[] Versions(string id)
            {
                if (m_fileData.TryGetValue(id, out var Value))
                    return Value.Item2;
                return Array.Empty<Types.VersionInfo>();
            }
            /// <summary>
            /// Returns an empty string when the id was never seen as an attachment, which is how
            /// callers tell top-level files from subfiles.
            /// </summary>
            public string ParentId(string id)
            {
                if (!m_subEntryMap.TryGetValue(id, out var entry))
                    return string.Empty;
                return entry;
            }

            /// <summary>
            /// Returns null for non-subfiles, and also when the parent only has version data
            /// stored.
            /// </summary>
            public Types.FileDataInfo ParentInfo(string id)
            {
                var pid = ParentId(id);
                if (string.IsNullOrWhiteSpace(pid))
                    return null;
                return m_fileData[pid].Item1;
            }

            /// <summary>
            /// Looks for the attachment first in the parent's current metadata, then in each stored
            /// version in order. It returns only the PDF and e-invoice bits of its flags, or None
            /// when nothing matches.
            /// </summary>
            public Types.SubfileFlags SubfileType(string id)
            {
                var pid = ParentId(id);
                if (string.IsNullOrWhiteSpace(pid))
                    return Types.SubfileFlags.None;
                var att = m_fileData[pid].Item1.AttachmentData?.FirstOrDefault(ad => ad.SubfileId == id);
                if (att == null && m_fileData[pid].Item2 != null)
                {
                    foreach (var v in m_fileData[pid].Item2)
                    {
                        att = v.AttachmentData?.FirstOrDefault(ad => ad.SubfileId == id);
                        if (att != null)
                            break;
                    }
                }
                if (att == null)
                    return Types.SubfileFlags.None;
                return att.Flags & (Types.SubfileFlags.PdfDocument | Types.SubfileFlags.EInvoicePreview | Types.SubfileFlags.EInvoiceValidation | Types.SubfileFlags.EInvoiceValidationData);
            }

            private Dictionary<string, Tuple<Types.FileDataInfo, Types.VersionInfo[]>> m_fileData = new Dictionary<string, Tuple<Types.FileDataInfo, Types.VersionInfo[]>>();
            private Dictionary<string, string> m_subEntryMap = new Dictionary<string, string>();
        }

        /// <summary>
        /// fileData is assigned in the finally block, so callers get the partly filled lookup even
        /// after an early return or an exception. It returns false only after an exception has been
        /// logged and shown.
        /// </summary>
        internal virtual bool LoadFileData(MelnoTec.Common.IProgressStatus progress,
                                           IEnumerable<ExportFile> requested, bool includeExportInfo, bool includeVersionMetadata,
                                           out ExportFileData fileData)
        {
            var data = new ExportFileData();
            try
            {
                List<string> removeIds = new List<string>();
                if (requested == null || !requested.Any())
                    return true;

                var fsEntries = new List<Types.FileSystemEntry>();
                fsEntries.AddRange(requested.Select(f => f.Entry));
                // Subentries are fetched exactly like top-level entries, so their metadata and
                // versions land in the same lookup.
                fsEntries.AddRange(requested.SelectMany(f => f.SubEntries));

                // number of items to read is the sum of all item and children numbers (because we don't have the number of versions yet)
                double progr = fsEntries.Sum(t => t.NumChildren + 1);
                double counter = 0;

                // Get metadata of all items
                AddMessage(Strings.tr._("Lade Dateimetadaten für {0} Dateien.", fsEntries.Count));
                // Ids go in blocks of 500; for example 1200 entries make three requests of 500,
                // 500 and 200 ids.
                for (int startIdx = 0; startIdx < fsEntries.Count; startIdx += NumItemsPerFetch)
                {
                    var fileData_block = m_source.GetFiles(fsEntries.Skip(startIdx).Take(NumItemsPerFetch).Select(tp => tp.Id).ToArray(),
                                                           (includeExportInfo ? Types.GetFilesFlag.Export : Types.GetFilesFlag.None));
                    counter += fileData_block.Length;
                    progress.Status(counter * 100.0 / progr, Strings.tr._("Lade Dateimetadaten..."));
                    foreach (var fdi in fileData_block)
                    {
                        // Denied files become PermissionDenied errors and are collected so the
                        // later version requests skip them.
                        if (!fdi.AccessDenied)
                            data.Add(fdi);
                        else
                        {
                            var fileName = Path.Combine(fdi.Path, fdi.Name);
                            AddError(fileName, ExportReportError.ErrorType.PermissionDenied,
                                     Strings.tr._("Der Zugriff auf die Datei '{0}' wurde verweigert!", fileName));
                            removeIds.Add(fdi.Id);
                            progr--;
                        }
                    }
                }
                fsEntries.RemoveAll(file => removeIds.Contains(file.Id));

                // Get version metadata of all items
                int index = 0;
                var versions = new List<string>();
                AddMessage(Strings.tr._("Lade {0} Versionsmetadaten von {1} Dateien.", progr - fsEntries.Count, fsEntries.Count));
                while (index < fsEntries.Count)
                {
                    versions.Clear();
                    // versionCount counts versions, not files, so one request asks for about
                    // NumItemsPerFetch (500) versions; entries without versions are skipped, and
                    // one file with more than 500 versions still makes a request by itself.
                    for (int versionCount = 0; versionCount < NumItemsPerFetch && index < fsEntries.Count;)
                    {
                        var entry = fsEntries[index++];
                        if (entry.NumChildren > 0)
                        {
                            versions.Add(entry.Id);
                            versionCount += (int)entry.NumChildren;
                        }
                    }
                    // The batch can only be empty once the remaining entries have no versions, so
                    // the loop ends there.
                    if (versions.Count == 0)
                        break;
                    var versionsData = m_source.GetVersions(versions.ToArray(), includeVersionMetadata);
                    counter += versionsData.Length;
                    progress.Status(counter * 100.0 / progr, Strings.tr._("Lade Versionsmetadaten..."));
                    // The response is grouped per file and each group is sorted with CKVersion, so
                    // each stored version array is in CKVersion order, and each call to Add gets a
                    // single file's versions as it requires.
                    foreach (var versions_of_file in versionsData.GroupBy(svi => svi.Id))
                        data.Add(versions_of_file.OrderBy(vd => new CKVersion(vd.Version)).ToArray());
                }

                return true;
            }
            catch (Exception ex)
            {
                LogAndShowError(Strings.tr._("Fehler beim Laden von Metadaten"), ex);
                return false;
            }
            finally
            {
                fileData = data;
            }
        }

        /// <summary>
        /// Size drives both batching and progress percentages in LoadFileContent.
        /// </summary>
        internal class DownloadElement
        {
            public DMSConnection.MultiDownloadElement Element { get; set; }
            public long Size { get; set; }
            public string ErrorName { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Returns true for a null or empty array. It returns false on cancellation or on an
        /// exception that escapes the retry handling. Every item is passed to the download delegate
        /// once, either with received data or with a stream that raises "Keine Daten erhalten!".
        /// </summary>
        internal virtual bool LoadFileContent(MelnoTec.Common.IProgressStatus progress,
                                              DownloadElement[] items,
                                              DMSConnection.MultiFileDownloadDelegate download)
        {
            try
            {
                if (items?.Any() == null || !items.Any())
                    return true;
                progress.Status(0, Strings.tr._("Exportiere Dateiinhalte..."));

                var size = items.Sum(i => i.Size);

                int index = 0;
                AddMessage(Strings.tr._("Exportiere {0} Dateiinhalte.", UtilityFunctions.FormatSize((ulong)size)));
                long downLoaded = 0;
                var batch = new List<DMSConnection.MultiDownloadElement>();
                // Keys are "FileId@Version"; two items with the same file and version make
                // ToDictionary throw, which lands in the outer catch and returns false.
                var itemDict = items.ToDictionary(i => i.Element.FileId + "@" + (i.Element.Version ?? DefaultVersion));
                while (index < items.Count())
                {
                    if (progress.Cancel)
                        return false;

                    batch.Clear();
                    long bSize = 0;
                    // Example: sizes 3 MiB, 2 MiB and 130 MiB. 3 and 2 are added (5 MiB); adding
                    // 130 would pass 128 MiB while 5 > 4 MiB, so the batch ends. The next batch
                    // starts at 0 and takes the 130 MiB item alone, after which bSize ≥
                    // MaxDownloadSize stops it.
                    for (; index < items.Count() && bSize < MaxDownloadSize; ++index)
                    {
                        if (bSize + items[index].Size > MaxDownloadSize && bSize > MinDownloadSize)
                            break;
                        bSize += items[index].Size;
                        batch.Add(items[index].Element);
                    }

                    // Each batch gets the slice of the overall percentage matching its share of
                    // the total bytes.
                    double startPct = downLoaded * 100.0 / size;
                    double endPct = (downLoaded + bSize) * 100.0 / size;
                    try
                    {
                        using var span = progress.GetProgressRange(startPct, endPct);

                        m_source.MultiFileDownloadInternal(span, batch.ToArray(), (id, stream) =>
                        {
                            // Elements are expected in request order. When one arrives, every
                            // earlier element still in the batch is treated as missed and gets an
                            // error stream. The arrived element and the missed ones are then
                            // removed, so after a failure the batch holds only elements not yet
                            // delivered.
                            var idx = batch.IndexOf(id);
                            if (idx >= 0)
                            {
                                for (int i = 0; i < idx; ++i)
                                {
                                    var errorStream = new PipeStreamEx();
                                    errorStream.ThrowException(new Exception(Strings.tr._("Keine Daten erhalten!")));
                                    var ele = batch[i];
                                    if (itemDict.TryGetValue(ele.FileId + "@" + (ele.Version ?? DefaultVersion), out var dw))
                                        downLoaded += dw.Size;
                                    download(ele, errorStream);
                                }
                                batch.RemoveRange(0, idx + 1);
                            }
                            if (itemDict.TryGetValue(id.FileId + "@" + (id.Version ?? DefaultVersion), out var downEle))
                                downLoaded += downEle.Size;
                            download(id, stream);
                        },
                        () => span.Cancel);
                    }
                    catch (Exception)
                    {
                        // jetzt alle, bei denen die Daten nicht angekommen sind einzeln herunterladen und etwaige Fehler ignorieren
                        foreach (var dele in batch)
                        {
                            // Each undelivered element is retried alone in its own progress slice.
                            var item = itemDict[dele.FileId + "@" + (dele.Version ?? DefaultVersion)];
                            startPct = downLoaded * 100.0 / size;
                            endPct = (downLoaded + item.Size) * 100.0 / size;
                            bool notReceived = true;
                            try
                            {
                                using var span = progress.GetProgressRange(startPct, endPct);

                                m_source.MultiFileDownloadInternal(span, new[] { dele }, (id, stream) =>
                                {
                                    downLoaded += item.Size;
                                    notReceived = false;
                                    download(id, stream);
                                },
                                () => span.Cancel);
                            }
                            catch (Exception e) when ((e.Unwrap() as DMSException)?.Type == Types.RequestResultType.DataCorrupted)
                            {
                            }
                            catch (Exception e)
                            {
                                if (dele.Version != null)
                                    AddMessage(Strings.tr._("Fehler beim Download ({0}): ", dele.FileId + "/" + dele.Version) + e.Message);
                                else
                                    AddMessage(Strings.tr._("Fehler beim Download ({0}): ", dele.FileId) + e.Message);
                            }
                            // Ensures the delegate is still called for an item that never arrived,
                            // with a stream that raises an error, and that its size still advances
                            // the progress.
                            if (notReceived)
                            {
                                var errorStream = new PipeStreamEx();
                                errorStream.ThrowException(new Exception(Strings.tr._("Keine Daten erhalten!")));
                                downLoaded += item.Size;
                                download(item.Element, errorStream);
                            }
                        }
                    }

                    // Cancellation is also checked after each batch, so the method returns false
                    // without the final 100 % status.
                    if (progress.Cancel)
                        return false;
                }
                progress.Status(100.0, Strings.tr._("Dateiinhalte erfolgreich exportiert!"), true);
            }
            catch (Exception ex)
            {
                LogAndShowError(Strings.tr._("Fehler beim Exportieren von Dateien"), ex);
                return false;
            }
            return true;
        }
        #endregion

        #region -- Internals --

        /// <summary>
        /// Writes the message to the log, shows it through the handler and appends it to the
        /// report.
        /// </summary>
        protected void LogAndShowError(string message)
        {
            MelnoTec.Common.Logging.WriteError(message);
            m_ExportHandler.ShowError(message);
            m_Report.Append(new ExportReportMessage(message));
        }

        /// <summary>
        /// The log gets the full exception; the user and report only see the unwrapped exception's
        /// message after the context.
        /// </summary>
        protected void LogAndShowError(string context, Exception ex)
        {
            MelnoTec.Common.Logging.WriteError(context, ex);
            ex = ex.Unwrap();
            m_ExportHandler.ShowError(context + ": " + ex.Message);
            m_Report.Append(new ExportReportMessage(context + ": " + ex.Message));
        }

        /// <summary>
        /// Goes to the handler and the report but not to the log.
        /// </summary>
        internal void AddMessage(string message)
        {
            m_ExportHandler.AddMessage(message);
            m_Report.Append(new ExportReportMessage(message));
        }

        /// <summary>
        /// The message is optional, but every call appends an error entry and increments
        /// m_errorCount.
        /// </summary>
        internal void AddError(string source, ExportReportError.ErrorType error, string message = null)
        {
            if (!string.IsNullOrWhiteSpace(message))
                AddMessage(message);
            m_Report.Append(new ExportReportError(source, error));
            m_errorCount++;
        }

        /// <summary>
        /// A failure is reported as cancelled when progress.Cancel is set, otherwise as failed;
        /// only success adds the counts summary.
        /// </summary>
        protected void ReportResult(bool success, MelnoTec.Common.IProgressStatus progress)
        {
            string msg;
            var result = string.Empty;

            if (!success)
                msg = progress.Cancel ? Strings.tr._("Der Export wurde abgebrochen.") : Strings.tr._("Der Export ist fehlgeschlagen.");
            else
            {
                msg = Strings.tr._("Der Export wurde beendet.");
                result = GetSuccessMessage();
            }

            progress.Status(100, string.Empty, string.Empty, (true));
            AddMessage(msg);
            if (!string.IsNullOrEmpty(result))
                AddMessage(result);
        }

        /// <summary>
        /// The report name uses the start time at minute resolution
        /// ("yyyyMMdd_HHmm_ExportReport.txt"); CheckFileName adds " (1)", " (2)", … if that file
        /// already exists.
        /// </summary>
        protected void SaveReport(string directory)
        {
            m_Report.Append(new ExportReportResult(ExportReport.ExportReportTexts.Num_Of_Files, m_FileCount));
            m_Report.Append(new ExportReportResult(ExportReport.ExportReportTexts.Export_Finished, DateTime.Now));

            var fileName = CheckFileName(directory, m_StartTimeStamp.ToString("yyyyMMdd_HHmm") + "_ExportReport.txt");
            m_Report.Save(fileName);
        }

        /// <returns>Eine Umbenennung des Pfades falls er wegen Eindeutigkeit geändert werden muss</returns>
        protected static string CheckDirectory(string basePath, string newDirectory)
        {
            // If "Export" and "Export (1)" both exist, this returns the path for "Export (2)". It
            // only picks a free name and creates nothing.
            var rename = UtilityFunctions.PathCombine(basePath, newDirectory);
            int n = 1;
            while (Directory.Exists(rename))
            {
                rename = UtilityFunctions.PathCombine(basePath, newDirectory + " (" + n.ToString() + ")");
                n++;
            }
            return rename;
        }

        /// <returns>Eine Umbenennung des Pfades falls er wegen Eindeutigkeit geändert werden muss</returns>
        protected static string CheckFileName(string basePath, string newFileName)
        {
            // Only the name part before the extension is numbered: "report.txt" becomes "report
            // (1).txt".
            var fn = Path.GetFileNameWithoutExtension(newFileName);
            var ex = Path.GetExtension(newFileName);
            var rename = UtilityFunctions.PathFileCombine(basePath, newFileName);
            int n = 1;
            while (File.Exists(rename))
            {
                rename = UtilityFunctions.PathFileCombine(basePath, fn + " (" + n.ToString() + ")" + ex);
                n++;
            }
            return rename;
        }

        /// <summary>
        /// Starts from "\\" and appends the folder's path and the given name only when m_root is
        /// not the special root id and GetFolder returns a folder.
        /// </summary>
        internal void GetRootFolderPath(string name)
        {
            RootFolderPath = "\\";
            if (string.Compare(m_root, RootFolderGUID) != 0)
            {
                var rFolder = m_source.GetFolder(m_root);
                if (rFolder != null)
                    RootFolderPath = Path.Combine(RootFolderPath, rFolder.Path, name);
            }
        }

        #endregion
    }
}
