/*
 * Copies a local directory tree into a remote folder hierarchy, driven by a recursive walker base
 * class through BeginIteration, EnterContainer, IterateChild and LeaveContainer. m_destination
 * works as a stack of destination items that runs alongside the source path: EnterContainer pushes
 * the created or reused folder, LeaveContainer pops it, and Tail is the current target. Before
 * each folder or file is created, CanCreateEntry checks for a name clash or an invalid name. A
 * clash is settled by a stored default ConflictAction, or by halting the job with a parameter
 * dictionary and reading the user's answer back from Job.Params. Uploads and updates stream
 * through a ProxyStream whose read callback adds to Size and throttles UpdateProgress, and failed
 * transfers loop on retry prompts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix
{
    /// <summary>
    /// Walker job whose overrides map each source directory to a destination folder and each source
    /// file to an uploaded file under the folder currently at the top of m_destination.
    /// </summary>
    internal class CopyFSRecursive : RecursiveFSJob
    {
        /// <summary>
        /// Destination stack: index 0 is the root item given to the constructor, and each
        /// successful EnterContainer pushes one folder that LeaveContainer pops again;
        /// BeginIteration checks the type of the root, and CurrentDestinationPath joins the names
        /// of all entries.
        /// </summary>
        private List<BaseItem> m_destination = new List<BaseItem>();
        /// <summary>
        /// Set when the user answers a failed upload with skip plus opt_This_Action; while it is
        /// true, a failed upload in CopyFileIntern ends at once with a null id instead of
        /// prompting.
        /// </summary>
        private bool m_cancel;
        /// <summary>
        /// Optional; when present, its GetMetadata result for the parent id is passed into the
        /// default metadata of each new upload.
        /// </summary>
        private IFSExtension m_extension;
        /// <summary>
        /// NotSet means the user is asked; Skip leaves the entry out; Rename uses the generated
        /// free name; Update reuses an existing folder or overwrites an existing file. The OCR
        /// prompt reuses Skip and Update (run OCR), and the permission prompt only stores Skip.
        /// </summary>
        public enum ConflictAction
        {
            NotSet,
            Skip,
            Rename,
            Update
        }

        /// <summary>
        /// Credentials per item id, filled lazily by GetCredentials; CheckDestination removes the
        /// entry for Tail before each permission retry so that the next check queries the
        /// connection again.
        /// </summary>
        public Dictionary<string, Credential[]> m_credCache = new Dictionary<string, Credential[]>();
        public Dictionary<string, Credential[]> CredentialCache
        {
            get { return m_credCache; }
        }

        /// <summary>
        /// Passed as the progress sink to both UploadNewFile and UpdateFile.
        /// </summary>
        private readonly IProgressStatus m_progress;
        //Copy parameters
        private string m_sourcePath = string.Empty;
        private string m_destPath = string.Empty;
        /// <summary>
        /// Bytes accounted so far: every byte read by the upload streams, plus the whole size of
        /// each skipped file; bytes read in a failed attempt are subtracted again before a retry.
        /// </summary>
        private long m_size;
        private int m_numFolders;
        private int m_numFiles;
        /// <summary>
        /// Used only as the byte part of the denominator in UpdateProgress and as the size_total
        /// value; it is set from outside.
        /// </summary>
        private long m_totalSize;
        private bool m_autoOCR;

        public string SourcePath
        {
            get { return m_sourcePath; }
            set { m_sourcePath = value; }
        }

        public string DestinationPath
        {
            get { return m_destPath; }
            set { m_destPath = value; }
        }

        public long Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        public int NumFolders
        {
            get { return m_numFolders; }
            set { m_numFolders = value; }
        }

        public int NumFiles
        {
            get { return m_numFiles; }
            set { m_numFiles = value; }
        }

        public long TotalSize
        {
            get { return m_totalSize; }
            set { m_totalSize = value; }
        }

        /// <summary>
        /// When true, new files are uploaded with the parent id "tmp" instead of the id of the real
        /// destination folder; updates of existing files are not affected.
        /// </summary>
        public bool TmpUpload
        {
            get { return m_upload; }
            set { m_upload = value; }
        }

        private bool m_upload;
        private int m_totalFolders;
        private int m_totalFiles;

        public int TotalFolders
        {
            get { return m_totalFolders; }
            set { m_totalFolders = value; }
        }

        public int TotalFiles
        {
            get { return m_totalFiles; }
            set { m_totalFiles = value; }
        }

        /// <summary>
        /// Stored answer for conflicts that cannot be updated in place: files that CanUpdate
        /// rejects, and folders whose clashing item is not a folder; set only when the answer came
        /// with opt_This_Action.
        /// </summary>
        public ConflictAction DefaultAction
        {
            get { return m_defAction; }
            set { m_defAction = value; }
        }
        /// <summary>
        /// Stored answer for folder conflicts where the clashing item is itself a folder; it takes
        /// precedence over DefaultAction for those.
        /// </summary>
        public ConflictAction DefaultFolderUpdAction
        {
            get { return m_defFolderUpdAction; }
            set { m_defFolderUpdAction = value; }
        }
        /// <summary>
        /// Stored answer for file conflicts where CanUpdate accepted the existing file.
        /// </summary>
        public ConflictAction DefaultUpdAction
        {
            get { return m_defUpdAction; }
            set { m_defUpdAction = value; }
        }
        /// <summary>
        /// Only Skip is ever stored here; it makes CheckDestination return false at once for every
        /// destination without write permission.
        /// </summary>
        public ConflictAction DefaultCredAction
        {
            get { return m_defCredAction; }
            set { m_defCredAction = value; }
        }
        /// <summary>
        /// Stored answer for the PDF OCR prompt; while it is NotSet, the user is asked for each PDF
        /// that qualifies.
        /// </summary>
        public ConflictAction DefaultOCRAction
        {
            get { return m_defOCRAction; }
            set { m_defOCRAction = value; }
        }

        private ConflictAction m_defAction;
        private ConflictAction m_defFolderUpdAction;
        private ConflictAction m_defUpdAction;
        private ConflictAction m_defCredAction;
        private ConflictAction m_defOCRAction;

        /// <summary>
        /// Types limits the walk to directories and files, and the destination becomes the bottom
        /// of the destination stack, so Tail is valid before the first EnterContainer.
        /// </summary>
        public CopyFSRecursive(IProgressStatus progress, BaseItem destination, IFSExtension extension)
        {
            m_extension = extension;
            Types = new[] {typeof (DirectoryInfo), typeof (FileInfo)};
            m_destination.Add(destination);
            m_progress = progress;
        }

        private IProgressStatus GetProgress()
        {
            return m_progress;
        }

        /// <summary>
        /// Refuses to start unless the upload is a directory upload and the root destination is a
        /// folder, PAC or server item; it sends an initial progress notice with an empty element
        /// before handing over to the base walk.
        /// </summary>
        public override bool BeginIteration()
        {
            if (Parent.UploadType != BgJobs.UploadType.Directory)
            {
                return false;
            }
            if (!(m_destination[0] is FolderItem || m_destination[0] is PACItem || m_destination[0] is ServerItem))
            {
                return false;
            }
            UpdateProgress(string.Empty);
            return base.BeginIteration();
        }

        /// <summary>
        /// Joins the Path entries, each prefixed with a backslash; entries "a" and "b" give "\a\b",
        /// and an empty Path gives an empty string.
        /// </summary>
        public string CurrentPath
        {
            get
            {
                string path = string.Empty;
                foreach (BgJobs.UploadFile entry in Path)
                {
                    path += "\\" + entry.Path;
                }
                return path;
            }
        }

        /// <summary>
        /// Same scheme over the destination stack, root included; it is only used in the
        /// no-permissions prompt.
        /// </summary>
        public string CurrentDestinationPath
        {
            get
            {
                string path = string.Empty;
                foreach (BaseItem entry in m_destination)
                {
                    path += "\\" + entry.Name;
                }
                return path;
            }
        }

        /// <summary>
        /// Top of the destination stack; it throws if the stack is ever empty, which balanced
        /// pushes and pops avoid, because the constructor adds the root.
        /// </summary>
        public BaseItem Tail
        {
            get { return m_destination[m_destination.Count - 1]; }
        }

        public bool AutoOCR
        {
            get { return m_autoOCR; }
            set { m_autoOCR = value; }
        }

        /// <summary>
        /// Write permission is checked on the current Tail before a folder is created, and again on
        /// the new folder after it is pushed. If the second check fails, the push is undone, so the
        /// method never returns false with an extra entry left on the stack.
        /// </summary>
        public override bool EnterContainer(BgJobs.UploadFile entry)
        {
            if (!CheckDestination())
            {
                return false;
            }
            if (entry.UploadType != BgJobs.UploadType.Directory)
            {
                return false;
            }
            BaseItem copyFolder = CopyFolder(Tail, entry);
            // Only the first folder or file handed back by the job records its id here, because
            // later calls see a non-empty ParentNewID.
            if (string.IsNullOrEmpty(ParentNewID) && copyFolder != null)
                ParentNewID = copyFolder.Id;
            if (copyFolder == null)
            {
                return false;
            }
            else
            {
                m_destination.Add(copyFolder);
                if (!CheckDestination())
                {
                    m_destination.RemoveAt(m_destination.Count - 1);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Only file entries are handled, and they are dropped without a prompt when the current
        /// destination ends up lacking create permission; the returned id and the update flag are
        /// discarded.
        /// </summary>
        public override void IterateChild(BgJobs.UploadFile entry)
        {
            if (entry.UploadType != BgJobs.UploadType.File)
            {
                return;
            }
            if (CheckDestination())
            {
                bool dummy;
                CopyFile(Tail, entry, out dummy);
            }
        }

        /// <summary>
        /// Pops unconditionally, so it relies on being paired with an EnterContainer that returned
        /// true and left its folder on the stack.
        /// </summary>
        public override void LeaveContainer(BgJobs.UploadFile entry)
        {
            m_destination.RemoveAt(m_destination.Count - 1);
        }

        public override void ContainerChildren(IEnumerable<BgJobs.UploadFile> entries)
        {
            // Not Implemented
        }

        /// <summary>
        /// The first call for an id asks the connection; later calls return the cached array until
        /// CheckDestination removes the entry.
        /// </summary>
        private Credential[] GetCredentials(BaseItem item)
        {
            if (!CredentialCache.ContainsKey(item.Id))
            {
                CredentialCache[item.Id] = item.Connection.GetCredentials(item.Id);
            }
            return CredentialCache[item.Id];
        }

        /// <summary>
        /// Create a new folder in the DMS-System.
        /// </summary>
        /// <param name="parent">Parent folder for new folder.</param>
        /// <param name="src">Path to be copied.</param>
        /// <returns>Returns the newly created or the existing folder, or null if the folder was not created.</returns>
        public BaseItem CopyFolder(BaseItem parent, BgJobs.UploadFile src)
        {
            // Counted before any conflict handling, so skipped and failed folders still advance
            // the folder count in the progress.
            NumFolders++;

            try
            {
                string folderName = src.FileName;
                string fileName;
                bool invalidFileName;
                // CanCreateEntry returns false both for a name clash and for an invalid name;
                // fileName receives the suggested free name in either case.
                bool conflict = !CanCreateEntry(parent, src.FileName, false, out var existing, out fileName, out invalidFileName);
                var isFolder = false;
                // isFolder is true only when the clashing item is a folder, which is the one case
                // where reusing the existing item is offered.
                if (existing is FolderItem)
                {
                    isFolder = true;
                }
                if (conflict)
                {
                    ConflictAction action = ConflictAction.NotSet;
                    // The folder-specific default is consulted only for clashes with an existing
                    // folder; every other folder conflict falls back to DefaultAction.
                    if (isFolder && DefaultFolderUpdAction != ConflictAction.NotSet)
                        action = DefaultFolderUpdAction;
                    else if (DefaultAction != ConflictAction.NotSet)
                        action = DefaultAction;
                    else
                    {
                        // The type value tells the prompt whether the name was invalid or clashed;
                        // updateable is sent only when the clash is with a folder, and dstname
                        // carries the suggested name.
                        var parms = new Dictionary<string, string>();
                        if (invalidFileName)
                            parms["type"] = "copyfile-invalid";
                        else
                            parms["type"] = "copyfile-conflict";
                        // Not "id": the halt notification carries the job's id under that name.
                        parms["existingid"] = existing?.Id;
                        parms["parentid"] = parent.Id;
                        parms["srcname"] = src.FileName;
                        parms["srcpath"] = src.FullPath;
                        parms["itemType"] = "FOLDER";
                        parms["srcsize"] = src.Size.ToString();
                        if (src.Modified != null)
                            parms["srcmodified"] = src.Modified.Value.ToString();
                        parms["uploadtype"] = src.UploadType.ToString("G");
                        if (isFolder)
                            parms["updateable"] = true.ToString();
                        parms["dstname"] = fileName;
                        // Once the job resumes, the user's answer is taken from Job.Params, which
                        // replaces the request dictionary.
                        Job.WaitForResume(parms);
                        parms = Job.Params;
                        // Only skip, update and create are accepted; a missing or other resumeType
                        // throws.
                        if (!parms.ContainsKey("resumeType") || ((parms["resumeType"] != "skip") && (parms["resumeType"] != "update") && (parms["resumeType"] != "create")))
                            throw new Exception("ERR_Invalid_Resume_CB");
                        // Mapping: skip gives Skip, create against an existing folder gives Update
                        // (reuse), and every other accepted answer, including update, gives
                        // Rename.
                        if (parms["resumeType"] == "skip")
                            action = ConflictAction.Skip;
                        else if (isFolder && parms["resumeType"] == "create")
                            action = ConflictAction.Update;
                        else
                            action = ConflictAction.Rename;
                        // The mere presence of opt_This_Action, whatever its value, stores the
                        // action as the default for the rest of the job.
                        if (parms.ContainsKey("opt_This_Action"))
                        {
                            if (isFolder)
                                DefaultFolderUpdAction = action;
                            else
                                DefaultAction = action;
                        }
                    }

                    // Skip returns null, which EnterContainer treats as failure, so nothing is
                    // pushed for this folder.
                    if (action == ConflictAction.Skip)
                    {
                        return null;
                    }
                    if (action == ConflictAction.Update)
                    {
                        // Update hands back the existing folder, so the folder's children are
                        // copied into it.
                        return existing;
                    }
                    // Rename creates the folder under the generated name, for example "Docs" next
                    // to an existing "Docs" becomes "Docs (2)".
                    folderName = fileName;
                }
                return CopyFolderIntern(parent, src, folderName);
            }
            catch (DMSException ex)
            {
                Logging.WriteException(ex);
                throw;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Creates the folder under the given name, taking the versioning and OCR flags from the
        /// parent's folder info when it can be read; a failure to read that info is logged and the
        /// defaults are kept. Creation then loops until it succeeds or the user skips or cancels.
        /// </summary>
        public BaseItem CopyFolderIntern(BaseItem parent, BgJobs.UploadFile src, string name)
        {
            var folder = new FolderInfo();
            folder.Name = name;
            // Just copy some ui state info from the parent if available
            try
            {
                FolderInfo parentInfo = Helper.GetFolderInfo(parent);
                if (parentInfo != null)
                {
                    folder.CreateVersionCreate = parentInfo.CreateVersionCreate;
                    folder.CreateVersionCheckin = parentInfo.CreateVersionCheckin;
                    folder.AutomaticOCR = parentInfo.AutomaticOCR;
                }
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
            string id;
            Dictionary<string, string> parms;
            do
            {
                string error = string.Empty;
                try
                {
                    // The creation and the copying of UI state share one try block, so an
                    // exception from either one leads to the failure prompt.
                    id = parent.Connection.CreateFolder(parent.Id, folder, src.Options);
                    Helper.CopyUIState(parent, id);
                    break;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    error = ex.Message;
                }
                parms = new Dictionary<string, string>();
                parms["type"] = "copyfolder-failed";
                parms["srcpath"] = src.FullPath;
                parms["srcsize"] = src.Size.ToString();
                if (src.Modified != null)
                    parms["srcmodified"] = src.Modified.Value.ToString();
                parms["uploadtype"] = src.UploadType.ToString("G");
                parms["dstname"] = folder.Name;
                parms["parentid"] = parent.Id;
                parms["error"] = error;
                Job.WaitForResume(parms);
                // A cancelled job yields null, the same result as a skip.
                if (Job.Cancel)
                    return null;
                parms = Job.Params;
                // Only skip and retry are accepted here; retry runs the creation again with the
                // same FolderInfo.
                if (!parms.ContainsKey("resumeType") || ((parms["resumeType"] != "skip") && (parms["resumeType"] != "retry")))
                    throw new Exception("ERR_Invalid_Resume_CB");
                if (parms["resumeType"] == "retry")
                    continue;
                else
                    return null;
            } while (true);
            // The new id is turned back into an item so the caller can push it as the next
            // destination; progress is reported only on success.
            BaseItem retval = parent.Connection.GetItem(id);
            UpdateProgress(src.FileName);
            return retval;
        }

        /// <summary>
        /// Copies a file into a directory without subdirectory creation.
        /// </summary>
        /// <param name="parent">Parent directory to import into.</param>
        /// <param name="src">File to be copied.</param>
        /// <param name="fileUpdated">Set when an existing file was updated instead of creating a new one.</param>
        /// <param name="opt">Edit options for the upload.</param>
        /// <returns>Id of the new copied file or null if file was not copied.</returns>
        public string CopyFile(BaseItem parent, BgJobs.UploadFile src, out bool fileUpdated, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            // fileUpdated is cleared first and set only on the Update branch.
            fileUpdated = false;
            // Counted up front, so skipped and failed files still advance the file count in the
            // progress.
            NumFiles++;
            try
            {
                // This is a single file we're copying. Check for correct names.
                string name;
                string fileName = src.FileName;
                bool invalidFileName;
                bool conflict = !CanCreateEntry(parent, fileName, true, out var existing, out name, out invalidFileName);
                // Computed even without a conflict; with no existing item CanUpdate yields false.
                bool updateable = CanUpdate(existing);
                if (conflict)
                {
                    ConflictAction action = ConflictAction.NotSet;
                    // The update default applies only when the existing file can be updated, and
                    // DefaultAction only when it cannot; if the matching default is NotSet, the
                    // user is asked.
                    if (updateable && DefaultUpdAction != ConflictAction.NotSet)
                        action = DefaultUpdAction;
                    else if ((!updateable) && DefaultAction != ConflictAction.NotSet)
                        action = DefaultAction;
                    else
                    {
                        var parms = new Dictionary<string, string>();
                        if (invalidFileName)
                            parms["type"] = "copyfile-invalid";
                        else
                            parms["type"] = "copyfile-conflict";
                        // Not "id": the halt notification carries the job's id under that name.
                        parms["existingid"] = existing?.Id;
                        // The source fields are read with null-conditional access here, so a null
                        // src gives null values in the prompt rather than throwing at this point.
                        parms["srcpath"] = src?.FullPath;
                        parms["srcname"] = src?.FileName;
                        parms["itemType"] = "FILE";
                        parms["srcsize"] = src?.Size.ToString();
                        if (src?.Modified != null)
                            parms["srcmodified"] = src.Modified.Value.ToString();
                        parms["dstname"] = name;
                        parms["uploadtype"] = src?.UploadType.ToString("G");
                        if (updateable)
                            parms["updateable"] = true.ToString();
                        Job.WaitForResume(parms);
                        if (Job.Cancel)
                            return null;
                        // The answer is read from Job.Params after the cancel check, which returns
                        // null with nothing uploaded.
                        parms = Job.Params;
                        if (!parms.ContainsKey("resumeType") || ((parms["resumeType"] != "skip") && (parms["resumeType"] != "update") && (parms["resumeType"] != "create")))
                            throw new Exception("ERR_Invalid_Resume_CB");
                        // Mapping: skip gives Skip, create against an updatable file gives Update
                        // (overwrite), and every other accepted answer, including update, gives
                        // Rename.
                        if (parms["resumeType"] == "skip")
                            action = ConflictAction.Skip;
                        else if (updateable && parms["resumeType"] == "create")
                            action = ConflictAction.Update;
                        else
                            action = ConflictAction.Rename;
                        if (parms.ContainsKey("opt_This_Action"))
                        {
                            if (updateable)
                            {
                                // Example: skip with opt_This_Action on an updatable file stores
                                // Skip in both defaults, so later non-updatable clashes are
                                // skipped too; a stored Update stays in DefaultUpdAction only.
                                DefaultUpdAction = action;
                                // All non-Updatable actions are in our NonUpdate.
                                if (action != ConflictAction.Update)
                                    DefaultAction = action;
                            }
                            else
                                DefaultAction = action;
                        }

                    }

                    // Update overwrites the existing file's content through UpdateFile and returns
                    // its result, which is the existing id, a new id if the user chose to upload
                    // as a new file, or null.
                    if (action == ConflictAction.Update)
                    {
                        string update = UpdateFile(src,existing, name, opt);

                        if (string.IsNullOrEmpty(ParentNewID))
                            ParentNewID = update;
                        fileUpdated = true;
                        return update;
                    }
                    else if (action == ConflictAction.Skip)
                    {
                        // A skipped file still adds its full size to Size, so the byte progress
                        // can reach TotalSize even though nothing was read.
                        Size += src.Size;
                        UpdateProgress(src.FileName);
                        return null;
                    }
                    // Rename uploads under the generated name, for example "report.pdf" becomes
                    // "report (2).pdf".
                    fileName = name;
                }

                string newFileID;
                // newFileID stays null when the upload failed and the user skipped or cancelled.
                CopyFileIntern(parent, src, fileName, out newFileID, opt);
                if (string.IsNullOrEmpty(ParentNewID))
                    ParentNewID = newFileID;
                return newFileID;
            }
            catch (DMSException ex)
            {
                Logging.WriteException(ex);
                throw;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw;
            }
        }

        /// <summary>
        /// Each pass of the loop opens a fresh source stream, wraps it for progress, builds
        /// metadata from the parent folder info and the extension, uploads, and may start OCR. A
        /// failure asks the user to retry or skip; id stays null unless an upload succeeded.
        /// </summary>
        public void CopyFileIntern(BaseItem parent, BgJobs.UploadFile src, string name, out string id, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            Dictionary<string, string> parms = new Dictionary<string, string>();
            id = null;

            // Wrapper to tell Connection.UploadNewFile() about progress.
            while (true)
            {
                // "Last" should be the amounts of bytes read during the failed upload.
                long last = 0;
                // last counts the bytes read in this attempt only, so a retry can subtract them; a
                // 10 MB file that fails after 4 MB lowers Size by 4 MB before the next attempt.
                string error = string.Empty;
                try
                {
                    // FileStream is invoked on each attempt, so a retry reads from the start of a
                    // newly opened stream.
                    using (var inStream = src.FileStream != null ? src.FileStream() : new FileInfo(src.FullPath).OpenRead())
                    {
                        using (var wrapper = new ProxyStream(inStream))
                        {
                            // Dates are read from disk only for path-based sources; sources that
                            // supply a stream keep the Created and Modified values they already
                            // carry.
                            if (src.FileStream == null)
                            {
                                var info = new FileInfo(src.FullPath);
                                src.Created = info.CreationTime;
                                src.Modified = info.LastWriteTime;
                            }
                            DateTime lastProgressUpdate = DateTime.Now;
                            // Progress is sent at most about every 200 ms; 1 MB read in 64 KB
                            // chunks within 150 ms adds to Size and last without any notification.
                            wrapper.ReadCallback = (read) =>
                            {
                                Size += read;
                                last += read;
                                if ((DateTime.Now - lastProgressUpdate).TotalMilliseconds > 200)
                                {
                                    UpdateProgress(src.FileName);
                                    lastProgressUpdate = DateTime.Now;
                                }
                            };
                            var parentInfo = Helper.GetFolderInfo(parent);
                            var metadata = DMSConnection.GetDefaultMetadata(parentInfo, name, m_extension?.GetMetadata(parent.Id));
                            // The import dates passed are the source's Created and Modified
                            // values.
                            id = parent.Connection.UploadNewFile(GetProgress(), m_upload ? "tmp" : parent.Id, wrapper, name, metadata, opt, FileImportDates.Create(src.Created, string.Empty, src.Modified, string.Empty));

                            // Trigger the OCR process for PDF files.
                            if (AutoOCR && System.IO.Path.GetExtension(name).Equals(".pdf", StringComparison.CurrentCultureIgnoreCase) && parentInfo?.AutomaticOCR == true)
                            {
                                // This runs only when AutoOCR is on, the name ends in ".pdf" in
                                // any case, and the parent folder has AutomaticOCR set; a stored
                                // default skips the prompt.
                                var action = DefaultOCRAction;

                                if (DefaultOCRAction == ConflictAction.NotSet)
                                {
                                    parms.Clear();
                                    parms["type"] = "pdf-ocr";
                                    parms["srcpath"] = src.FullPath;
                                    parms["srcname"] = src.FileName;
                                    parms["itemType"] = "FILE";
                                    parms["srcsize"] = src?.Size.ToString();
                                    if (src != null && src.Modified != null)
                                        parms["srcmodified"] = src.Modified.Value.ToString();
                                    parms["uploadtype"] = src?.UploadType.ToString("G");
                                    // The file is already uploaded at this point; a cancel leaves
                                    // the retry loop with id set and no OCR started.
                                    Job.WaitForResume(parms);
                                    if (Job.Cancel)
                                    {
                                        break;
                                    }
                                    parms = Job.Params;
                                    // Only skip and create are accepted; create maps to Update,
                                    // which starts OCR.
                                    if (!parms.ContainsKey("resumeType") || (parms["resumeType"] != "skip" && parms["resumeType"] != "create"))
                                    {
                                        throw new Exception("ERR_Invalid_Resume_CB");
                                    }

                                    if (parms["resumeType"] == "skip")
                                    {
                                        action = ConflictAction.Skip;
                                    }
                                    else
                                    {
                                        action = ConflictAction.Update;
                                    }

                                    if (parms.ContainsKey("opt_This_Action"))
                                    {
                                        DefaultOCRAction = action;
                                    }
                                }

                                if (action == ConflictAction.Update)
                                {
                                    // Start the OCR process.
                                    parent.Connection.ContentConnection.OcrFile(id);
                                }
                            }
                        } // End of using
                    }
                    // Success, including a skipped or declined OCR step, leaves the retry loop.
                    break;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    // If an exception is thrown we need to show an error.
                    error = e.Message;
                }

                // Ask what to do when upload failed
                if (m_cancel)
                    break;
                // Reached only after a failed attempt while m_cancel is false; the prompt reuses
                // the same dictionary after clearing it.
                parms.Clear();
                parms["type"] = "copyfile-failed";
                parms["srcpath"] = src.FullPath;
                parms["srcname"] = src.FileName;
                parms["srcsize"] = src.Size.ToString();
                if (src.Modified != null)
                    parms["srcmodified"] = src.Modified.Value.ToString();
                parms["uploadtype"] = src.UploadType.ToString("G");
                parms["dstname"] = name;
                parms["parentid"] = parent.Id;
                parms["error"] = error;
                Job.WaitForResume(parms);
                if (Job.Cancel)
                    break;
                parms = Job.Params;
                if (!parms.ContainsKey("resumeType") || ((parms["resumeType"] != "skip") && (parms["resumeType"] != "retry")))
                    throw new Exception("ERR_Invalid_Resume_CB");
                // Any answer other than retry is a skip; with opt_This_Action it also sets
                // m_cancel, so later failed uploads end without asking.
                if (parms["resumeType"] != "retry")
                {
                    if (!parms.ContainsKey("opt_This_Action"))
                        break;
                    m_cancel = true;
                    break;
                }
                // Fixup the size because were going to retry.
                Size -= last;
            }
            // Runs after every outcome, so the final byte count reaches the progress display.
            UpdateProgress(src.FileName);
        }

        /// <summary>
        /// Overwrites the content of dst while holding its lock, and returns dst.Id on success. On
        /// failure the user may retry, skip (null), or choose update, which uploads the source as a
        /// new file named newName in dst's parent.
        /// </summary>
        public string UpdateFile(BgJobs.UploadFile src, BaseItem dst, string newName, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            while (true)
            {
                string error = string.Empty;
                long last = 0;
                try
                {
                    // The lock object is disposed when the using block ends, whether the upload
                    // succeeds or throws.
                    using (dst.Connection.AcquireLock(dst.Id))
                    {
                        using (var inStream = src.FileStream != null ? src.FileStream() : new FileInfo(src.FullPath).OpenRead())
                        {
                            using (var wrapper = new ProxyStream(inStream))
                            {
                                DateTime lastProgressUpdate = DateTime.Now;
                                wrapper.ReadCallback = (read) =>
                                {
                                    Size += read;
                                    last += read;
                                    if ((DateTime.Now - lastProgressUpdate).TotalMilliseconds > 200)
                                    {
                                        UpdateProgress(src.FileName);
                                        lastProgressUpdate = DateTime.Now;
                                    }
                                };
                                // The upload always passes FileSystemEditOptions.None.
                                dst.Connection.UpdateFile(GetProgress(), dst.Id, wrapper, FileSystemEditOptions.None);
                            } // End of using
                        }

                    }
                    return dst.Id;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    // If an exception is thrown we need to show an error.
                    error = e.Unwrap().Message;
                }

                
                // Unlike the new-file prompt, this one carries dstid, and parentid is taken from
                // dst's parent.
                var parms = new Dictionary<string, string>();
                parms["type"] = "copyfile-failed";
                parms["srcpath"] = src.FullPath;
                parms["srcname"] = src.FileName;
                parms["srcsize"] = src.Size.ToString();
                if (src.Modified != null)
                    parms["srcmodified"] = src.Modified.Value.ToString();
                parms["uploadtype"] = src.UploadType.ToString("G");
                parms["dstid"] = dst.Id;
                parms["parentid"] = dst.Parent.Id;
                parms["dstname"] = newName;
                parms["error"] = error;
                Job.WaitForResume(parms);
                if (Job.Cancel)
                    break;
                parms = Job.Params;
                // Accepts skip, retry and update; anything else throws.
                if (!parms.ContainsKey("resumeType") || ((parms["resumeType"] != "skip") && (parms["resumeType"] != "retry") && (parms["resumeType"] != "update")))
                    throw new Exception("ERR_Invalid_Resume_CB");
                // update falls back to creating a new file under the generated name, and that id,
                // or null if that upload also fails, becomes the result.
                if (parms["resumeType"] == "update")
                {
                    string id;
                    CopyFileIntern(dst.Parent, src, newName, out id);
                    return id;
                }

                if (parms["resumeType"] != "retry")
                {
                    break;
                }
                // Fixup the size because were going to retry.
                Size -= last;
            }
            // Reached after a skip or a cancel; the null result still leaves CopyFile reporting
            // fileUpdated as true.
            UpdateProgress(src.FileName);
            return null;
        }

        /// <summary>
        /// Returns whether a file or folder can be created on the specified parent with the given name. It won't
        /// update the name even for invalid file and folder names.
        /// </summary>
        /// <param name="parent">Parent element to upload to</param>
        /// <param name="name">Name of foldername or filename</param>
        /// <param name="isFile">Indicator whether it's a file or folder to upload</param>
        /// <param name="existingEntry">BaseItem of the conflicting item or null in case of an invalid file or folder name</param>
        /// <param name="newName">New folder name with an incremented number in the form of name (x).ext. It is not updated for invalid folders or file names</param>
        /// <param name="invalidName">Indicator whether the current name of the item is invalid</param>
        /// <returns></returns>
        public bool CanCreateEntry(BaseItem parent, string name, bool isFile, out BaseItem existingEntry, out string newName, out bool invalidName)
        {
            // A valid name with no case-insensitive match among the parent's files and folders
            // returns true. A clash returns false with the clashing item and a numbered free name.
            // An invalid name returns false with the sanitized name numbered in newName, and with
            // existingEntry set only if the sanitized name also clashes.
            existingEntry = null;
            newName = null;
            invalidName = false;
            bool canCreate = true;
            if (!UtilityFunctions.ValidFileSystemName(name))
            {
                newName = UtilityFunctions.CreateValidFileSystemName(name);
                canCreate = false;
                invalidName = true;
            }

            // Children are read without the cache, so entries created earlier in this job are
            // seen.
            var children = parent.Connection.GetItemsNonCached(parent, new[] { typeof(FileItem), typeof(FolderItem) }, true);
            if (children == null)
            {
                // With no child list, a valid name counts as creatable, while an invalid one
                // returns false with the plain sanitized name and no number.
                return canCreate;
            }
            if (canCreate)
            {
                if (children.All((child) => (!child.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))) == true)
                {
                    return canCreate;
                }
                foreach (var child in children)
                {
                    if (child.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A clashing child that is not a FileSystemEntryItem leaves existingEntry
                        // null.
                        existingEntry = child as FileSystemEntryItem;
                        break;
                    }
                }
                newName = GenNewName(name, isFile, children);
            }
            else
            {
                foreach (var child in children)
                {
                    if (child.Name.Equals(newName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        existingEntry = child as FileSystemEntryItem;
                        break;
                    }
                }
                // The sanitized name is always numbered, even when no child has that name; if S is
                // free, newName still becomes "S (2)" or the next free number.
                newName = GenNewName(newName, isFile, children);
            }
            return false;
        }

        /// <summary>
        /// Returns whether an existing item under the parent can be updated. When it is false resolving a conflict would require
        /// to rename the item
        /// </summary>
        /// <param name="existingEntry"></param>
        /// <returns></returns>
        public bool CanUpdate(BaseItem existingEntry)
        {
            // Only files can be updated; folders and null always give false.
            if (existingEntry == null || !(existingEntry is FileItem))
                return false;
            var fileItem = (FileItem)existingEntry;
            // The file's data is ensured before its credentials, lock state and CanEdit flag are
            // read.
            Helper.EnsureHasData(fileItem);
            ICredentialItem ci = existingEntry as ICredentialItem;

            if (ci == null || !ci.Credentials.Contains(Credential.Update))
            {
                return false;
            }

            // Grouped as (locked and not own lock) or not editable: a file locked by someone else,
            // or one without edit rights, is rejected even when it has the Update credential.
            if ((fileItem.Locked) && (!fileItem.OwnLock) || (!fileItem.CanEdit))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Produces "name (n)ext" with the lowest n, counting from 2 or from one past an existing
        /// suffix, that matches no existing item name ignoring case.
        /// </summary>
        public static string GenNewName(string name, bool isFile, IEnumerable<BaseItem> existingItems)
        {
            // Matches a trailing "(digits)" with an optional space before it; "Docs (4)" and
            // "Docs(4)" both give base "Docs" and number 4.
            var reg = new Regex(@"^(?<name>.*?) ?\((?<num>[0-9]+)\)$");
            var newName = string.Empty;
            var fname = name;
            var ext = string.Empty;
            if (isFile)
            {
                // For files, the extension is split off first, so "a (2).txt" is matched on "a
                // (2)" and keeps ".txt".
                fname = System.IO.Path.GetFileNameWithoutExtension(name);
                ext = System.IO.Path.GetExtension(name);
            }
            var num = 2;
            var match = reg.Match(fname);
            if (match.Success)
            {
                // An empty "()" suffix does not match, so a name like "x ()" keeps it and gets
                // a number appended.
                num = Convert.ToInt32(match.Groups["num"].Value);
                fname = match.Groups["name"].Value;
                ++num;
            }
            int oldNum;
            // Each time a candidate clashes, the number goes up and the scan starts over; the loop
            // ends after a full pass with no clash. With "x.txt", "x (2).txt" and "x (3).txt"
            // present, "x.txt" yields "x (4).txt".
            do
            {
                oldNum = num;
                newName = fname + @" (" + (num) + @")" + ext;
                if (existingItems != null)
                {
                    foreach (var c in existingItems)
                    {
                        if (newName.Equals(c.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            ++num;
                            break;
                        }
                    }
                }
            } while (oldNum != num);
            return newName;
        }

        public bool CheckDestination()
        {
            // Loops until the current Tail grants CreateFileSystemEntry; each retry drops the
            // cached credentials so the next check asks the connection again.
            while (!GetCredentials(Tail).Contains(Credential.CreateFileSystemEntry))
            {
                // A stored Skip ends the check without a prompt.
                if (DefaultCredAction == ConflictAction.Skip)
                    return false;
                var parms = new Dictionary<string, string>();
                parms["type"] = "no-permissions";
                parms["destinationid"] = Tail.Id;
                parms["destinationpath"] = CurrentDestinationPath;
                Job.WaitForResume(parms);
                if (Job.Cancel)
                    return false;
                parms = Job.Params;
                if (!parms.ContainsKey("resumeType") || ((parms["resumeType"] != "skip") && (parms["resumeType"] != "retry")))
                    throw new Exception("ERR_Invalid_Resume_CB");
                // Skip returns false, and with opt_This_Action it is stored so that later
                // destinations without permission are skipped silently.
                if (parms["resumeType"] == "skip")
                {
                    if (parms.ContainsKey("opt_This_Action"))
                    {
                        DefaultCredAction = ConflictAction.Skip;
                    }
                    return false;
                }
                CredentialCache.Remove(Tail.Id);
            }
            return true;
        }

        /// <summary>
        /// Sends counts and byte totals to the job; each file or folder weighs 100 units on top of
        /// its bytes.
        /// </summary>
        public void UpdateProgress(string currentElement)
        {
            var parms = new Dictionary<string, string>();
            parms["src_current"] = CurrentPath;
            parms["current_element"] = currentElement;
            parms["src_base"] = SourcePath;
            parms["dst_base"] = DestinationPath;
            parms["numfiles"] = NumFiles.ToString();
            parms["numfolders"] = NumFolders.ToString();
            parms["srcsize"] = Size.ToString();
            parms["numfiles_total"] = TotalFiles.ToString();
            parms["numfolders_total"] = TotalFolders.ToString();
            parms["size_total"] = TotalSize.ToString();
            // Example: 3 of 10 entries done and 5000 of 20000 bytes gives current 300 + 5000 =
            // 5300 and total 1000 + 20000 = 21000.
            long current = (NumFolders + NumFiles) * 100 + Size;
            long total = (TotalFolders + TotalFiles) * 100 + TotalSize;
            Job.NotifyProgress(current, total, "STR_Prog_Copy", parms);
        }
    }
}
