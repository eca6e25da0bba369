/*
 * Copies a tree of folders, files and links from a document-management source into a destination
 * item, driven by the base job's callbacks: EnterContainer creates a matching folder and pushes it
 * onto m_Destination, IterateChild copies each file or link into the folder on top of that stack,
 * and LeaveContainer pops it again. Before writing, each step checks credentials through a per-id
 * cache and looks for name clashes with CanCreateEntry. Clashes and errors are settled either by a
 * remembered default action or by pausing the job with Job.WaitForResume and reading the answer
 * back from Job.Params. File data flows from a background extraction thread through a pipe into
 * the upload call, and the byte and item counters feed UpdateProgress. With EnforceCreateVersion
 * set, uploads are collected in TmpFiles, and DoFinish must be called afterwards to turn them into
 * versions or delete them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using TorroNix.SystemItems;

using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;

namespace TorroNix
{
    internal partial class CopyRecursive : RecursiveDBJob
    {
        /// <summary>
        /// Choices for settling a credential error, a name clash or a link. NotSet means no
        /// remembered answer yet, so the user is asked. Copy is only stored in
        /// DefaultFileLinkAction, where it means "convert the link into a real file".
        /// </summary>
        public enum ConflictAction
        {
            NotSet,
            Skip,
            Rename,
            Update,
            Copy
        };

        /// <summary>
        /// Buffer size of each PipeStream between the extraction thread and the upload, 524288
        /// bytes (512 KiB).
        /// </summary>
        private const int PIPESIZE = 524288;

        /// <summary>
        /// Runs the source extraction of every file transfer off the calling thread, so that the
        /// upload on the calling thread can read from the pipe while the extraction fills it.
        /// </summary>
        private readonly ThreadDispatcher m_AsyncDispatcher = new ThreadDispatcher("CopyRecursive");
        /// <summary>
        /// Stack of destination containers that mirrors the source depth. Index 0 is the root given
        /// to the constructor, and the last element (Tail) is the folder that children are copied
        /// into.
        /// </summary>
        private readonly List<BaseItem> m_Destination = new List<BaseItem>();
        /// <summary>
        /// Credentials per item id, filled lazily by GetCredentials. The retry paths remove one
        /// entry at a time so that the next check fetches fresh rights.
        /// </summary>
        private readonly Dictionary<string, Credential[]> m_Credentials = new Dictionary<string, Credential[]>();
        /// <summary>
        /// False until the first folder of a run has been created, so that DestinationOptions
        /// applies only to that top folder. BeginIteration resets it.
        /// </summary>
        private bool FirstFolderCreated;

        /// <summary>
        /// After a run with EnforceCreateVersion, passes the ids of all uploaded files (the
        /// TmpFiles keys) together with the id-to-parent map to BgJobs.DoVersionArchiveOCR. If that
        /// returns false, the uploaded entries are deleted through parent's connection. In every
        /// case the map is cleared, so a second call does nothing until new uploads are recorded.
        /// </summary>
        internal void DoFinish(BaseItem parent, IProgressParentWindow pwin)
        {
            if (EnforceCreateVersion)
            {
                var tmp_files = TmpFiles;
                if (tmp_files is not null && tmp_files.Any())
                {
                    var flags = BgJobs.UploadFlags.None;
                    // OR-ing onto None leaves exactly EnforceCreateVersion and
                    // VersionWithoutDialog set.
                    flags |= BgJobs.UploadFlags.EnforceCreateVersion | BgJobs.UploadFlags.VersionWithoutDialog;
                    if (!BgJobs.DoVersionArchiveOCR(pwin, parent, tmp_files.Keys.ToArray(), flags, TmpFiles))
                    {
                        // Only the keys are deleted, that is the ids returned by UploadNewFile.
                        // The values are the target parent ids.
                        parent.Connection.DeleteEntries(TmpFiles.Select(kvp => kvp.Key).ToArray());
                    }
                    TmpFiles.Clear();
                }
            }
        }

        /// <summary>
        /// True only for a folder whose credentials are already in the cache. ContainerChildren
        /// uses it to pick the entries whose cached rights it refreshes.
        /// </summary>
        private bool IsScaned(BaseItem item)
        {
            return item is FolderItem && CredentialCache.ContainsKey(item.Id);
        }

        public Dictionary<string, Credential[]> CredentialCache
        {
            get { return m_Credentials; }
        }

        /// <summary>
        /// The destination becomes the bottom of the m_Destination stack. The base job's Types is
        /// set to folder and file items.
        /// </summary>
        public CopyRecursive(IProgressStatus progress, BaseItem destination)
        {
            Types = new Type[] { typeof(FolderItem), typeof(FileItem) };
            m_Destination.Add(destination);
            m_progress = progress;
        }

        private readonly IProgressStatus m_progress;

        /// <summary>
        /// Progress sink handed to every upload and update call. It is the one passed to the
        /// constructor.
        /// </summary>
        private IProgressStatus GetAsyncProgress()
        {
            return m_progress;
        }

        /// <summary>
        /// Refuses to start unless the source Parent is a FolderItem or PACItem and the root
        /// destination is a FolderItem, PACItem or ServerItem. It resets FirstFolderCreated so that
        /// a reused instance applies DestinationOptions again, and it sends an initial progress
        /// report before delegating.
        /// </summary>
        public override bool BeginIteration()
        {
            if (Parent is not FolderItem && Parent is not PACItem)
            {
                return false;
            }

            if (m_Destination[0] is not FolderItem && m_Destination[0] is not PACItem && m_Destination[0] is not ServerItem)
            {
                return false;
            }

            FirstFolderCreated = false;
            UpdateProgress(string.Empty);
            return base.BeginIteration();
        }

        #region Properties

        /// <summary>
        /// Joins the names of the base job's Path items, each prefixed with "/". For example, items
        /// "Root" and "Sub" give "/Root/Sub", and an empty path gives an empty string.
        /// </summary>
        public string CurrentPath
        {
            get
            {
                string res = string.Empty;
                foreach (BaseItem item in Path)
                {
                    res += "/" + item.Name;
                }

                return res;
            }
        }

        /// <summary>
        /// Same format as CurrentPath, but built from the destination stack, so the root
        /// destination's name comes first. CheckDestination sends it as the "_path_" parameter.
        /// </summary>
        public string CurrentDestinationPath
        {
            get
            {
                string res = string.Empty;
                foreach (BaseItem item in m_Destination)
                {
                    res += "/" + item.Name;
                }

                return res;
            }
        }

        private long m_size;
        /// <summary>
        /// Bytes handled so far, including sizes of skipped files. It rises during transfers and is
        /// lowered again by the bytes of a failed attempt before a retry.
        /// </summary>
        public long Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        private string m_sourcePath = string.Empty;
        public string SourcePath
        {
            get { return m_sourcePath; }
            set { m_sourcePath = value; }
        }

        private string m_destinationPath = string.Empty;
        public string DestinationPath
        {
            get { return m_destinationPath; }
            set { m_destinationPath = value; }
        }

        private int m_folders;
        public int NumFolders
        {
            get { return m_folders; }
            set { m_folders = value; }
        }

        private int m_files;
        public int NumFiles
        {
            get { return m_files; }
            set { m_files = value; }
        }

        private int m_links;
        public int NumLinks
        {
            get { return m_links; }
            set { m_links = value; }
        }

        private long m_totalSize;
        public long TotalSize
        {
            get { return m_totalSize; }
            set { m_totalSize = value; }
        }

        /// <summary>
        /// Maps the id of each file uploaded while EnforceCreateVersion is set to the id of the
        /// folder it was meant for. It is filled by the upload loops and consumed by DoFinish.
        /// </summary>
        private readonly Dictionary<string, string> m_tmpFiles = new Dictionary<string, string>();
        public Dictionary<string, string> TmpFiles
        {
            get { return m_tmpFiles; }
        }

        private bool m_enforceCreateVersion = false;

        /// <summary>
        /// When true, uploads target the literal "newversion" instead of the parent id, and every
        /// new id is recorded in TmpFiles.
        /// </summary>
        public bool EnforceCreateVersion
        {
            get { return m_enforceCreateVersion; }
            set { m_enforceCreateVersion = value; }
        }

        private int m_totalFolders;
        /// <summary>
        /// The totals are only read here, by UpdateProgress, as the denominator of the progress
        /// value.
        /// </summary>
        public int TotalFolders
        {
            get { return m_totalFolders; }
            set { m_totalFolders = value; }
        }

        private int m_totalFiles;
        public int TotalFiles
        {
            get { return m_totalFiles; }
            set { m_totalFiles = value; }
        }

        private int m_totalLinks;
        public int TotalLinks
        {
            get { return m_totalLinks; }
            set { m_totalLinks = value; }
        }

        private ConflictAction m_defaultAction = ConflictAction.NotSet;
        /// <summary>
        /// Remembered answer for clashes that cannot be handled by updating: a file clash where
        /// CanUpdate is false, or a folder clash with something that is not another folder.
        /// </summary>
        public ConflictAction DefaultAction
        {
            get { return m_defaultAction; }
            set { m_defaultAction = value; }
        }

        private ConflictAction m_defaultFolderUpdAction = ConflictAction.NotSet;
        /// <summary>
        /// Remembered answer for folder clashes with an existing, different FolderItem. Update then
        /// merges into that folder.
        /// </summary>
        public ConflictAction DefaultFolderUpdAction
        {
            get { return m_defaultFolderUpdAction; }
            set { m_defaultFolderUpdAction = value; }
        }

        private ConflictAction m_defaultUpdAction = ConflictAction.NotSet;
        /// <summary>
        /// Remembered answer for file clashes where the existing file can be overwritten. Storing
        /// Skip or Rename here also stores it in DefaultAction.
        /// </summary>
        public ConflictAction DefaultUpdAction
        {
            get { return m_defaultUpdAction; }
            set { m_defaultUpdAction = value; }
        }

        private ConflictAction m_defaultCredAction = ConflictAction.NotSet;
        /// <summary>
        /// Only ever set to Skip. Once set, every later credential failure, on source or
        /// destination, is skipped without asking.
        /// </summary>
        public ConflictAction DefaultCredAction
        {
            get { return m_defaultCredAction; }
            set { m_defaultCredAction = value; }
        }

        private ConflictAction m_defaultFolderLinkAction = ConflictAction.NotSet;
        /// <summary>
        /// Only ever set to Skip, which makes CopyFolderLink return at once.
        /// </summary>
        public ConflictAction DefaultFolderLinkAction
        {
            get { return m_defaultFolderLinkAction; }
            set { m_defaultFolderLinkAction = value; }
        }

        private ConflictAction m_defaultFileLinkAction = ConflictAction.NotSet;
        /// <summary>
        /// Skip makes CopyFileLink only count the link's size. Copy makes it convert every link
        /// without asking.
        /// </summary>
        public ConflictAction DefaultFileLinkAction
        {
            get { return m_defaultFileLinkAction; }
            set { m_defaultFileLinkAction = value; }
        }

        private FileSystemEditOptions m_destinationOptions = FileSystemEditOptions.None;
        /// <summary>
        /// Options passed to CreateFolder for the first folder of the run only. Later folders use
        /// None.
        /// </summary>
        public FileSystemEditOptions DestinationOptions
        {
            get { return m_destinationOptions; }
            set { m_destinationOptions = value; }
        }

        #endregion

        #region RecursiveDBJob
        /// <summary>
        /// Destination folder for the current source level. The assert documents that the root
        /// destination is never popped.
        /// </summary>
        public BaseItem Tail
        {
            get
            {
                Debug.Assert(m_Destination.Count > 0);
                return m_Destination[m_Destination.Count - 1];
            }
        }

        /// <summary>
        /// Creates the destination counterpart of a source folder and makes it the new Tail. It
        /// checks write rights on the current Tail first, then on the new folder. On any false
        /// return nothing remains pushed, which keeps the stack depth equal to the number of
        /// entered levels.
        /// </summary>
        public override bool EnterContainer(BaseItem entry)
        {
            // check if we still have the credentials for destination folder; abort if not
            if (!CheckDestination())
            {
                return false;
            }

            if (entry is not FolderItem && entry is not PACItem)
            {
                return false;
            }

            // Only the very first folder created in a run gets DestinationOptions.
            BaseItem tmp = CopyFolder(Tail, entry, FirstFolderCreated ? FileSystemEditOptions.None : DestinationOptions);
            // Set even when CopyFolder returns null, so a skipped top folder still uses up the
            // one-time options.
            FirstFolderCreated = true;
            if (tmp == null)
            {
                return false;
            }

            // Pushed before the check because CheckDestination always tests Tail. It is popped
            // again if the new folder has no edit rights.
            m_Destination.Add(tmp);
            if (!CheckDestination())
            {
                m_Destination.RemoveAt(m_Destination.Count-1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles the non-container children: plain files and file or folder links. Other types
        /// are ignored. Nothing is copied if the current destination lacks rights or the user
        /// skips.
        /// </summary>
        public override void IterateChild(BaseItem entry)
        {
            if (entry is not FileItem && entry is not FileLinkItem && entry is not FolderLinkItem)
            {
                return;
            }
            if (CheckDestination())
            {
                if (entry is FileLinkItem)
                {
                    CopyFileLink(Tail, entry as FileLinkItem);
                }
                else if (entry is FolderLinkItem)
                {
                    CopyFolderLink(Tail, entry as FolderLinkItem);
                }
                else
                {
                    // CKVersion.Zero makes CopyFile copy the item itself instead of looking up a
                    // stored version.
                    CopyFile(Tail, (FileItem)entry, entry.Name, CKVersion.Zero);
                }
            }
        }

        /// <summary>
        /// Pops without checking, so it must be paired one-to-one with an EnterContainer that
        /// returned true. An extra call would pop the wrong level or the root.
        /// </summary>
        public override void LeaveContainer(BaseItem entry)
        {
            m_Destination.RemoveAt(m_Destination.Count - 1);
        }

        /// <summary>
        /// Re-reads the credentials of child folders that already have a cache entry, replacing
        /// them with fresh values from the server. Children without an entry are left for lazy
        /// loading.
        /// </summary>
        public override void ContainerChildren(IEnumerable<BaseItem> entries)
        {
            foreach (var entry in entries.Where(IsScaned))
            {
                CredentialCache[entry.Id] = entry.Connection.GetCredentials(entry.Id);
            }
        }

        /// <summary>
        /// Looks up the cache first and asks the connection only on a miss. The retry loops rely on
        /// removing the entry to force the next call back to the server.
        /// </summary>
        private Credential[] GetCredentials(SystemConnection system, string itemId)
        {
            if (!CredentialCache.ContainsKey(itemId))
            {
                CredentialCache[itemId] = system.GetCredentials(itemId);
            }

            return CredentialCache[itemId];
        }

        private Credential[] GetCredentials(BaseItem item)
        {
            return GetCredentials(item.Connection, item.Id);
        }

        #endregion

        #region ObjectOperations & ConflictResolution

        /// <summary>
        /// Creates a copy of a source folder under parent and returns the new folder, an existing
        /// folder to merge into (Update), or null when skipped or cancelled. NumFolders counts
        /// every attempt, including skipped ones. Order: source rights, then name clash resolution,
        /// then creation through CopyFolderIntern.
        /// </summary>
        public BaseItem CopyFolder(BaseItem parent, BaseItem src, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            NumFolders++;
            try
            {
                FolderInfo info = src.Connection.GetFolder(src.Id);
                string newName;
                string name = info.Name;
                
                // get credentials
                while (!GetCredentials(src).Contains(Credential.EditInfoCreate))
                {
                    // A remembered "always skip" from any earlier credential error ends here
                    // without asking.
                    if (DefaultCredAction == ConflictAction.Skip)
                    {
                        return null;
                    }
                    
                    // ask for action
                    Dictionary<string, string> lparams = new Dictionary<string, string>();
                    lparams["_jobtype_"] = "CredItemErr";
                    lparams["_itemid_"] = src.Id;
                    lparams["_src_"] = info.Path;
                    lparams["_name_"] = name;
                    // The pause protocol: the job is suspended with "_jobtype_" and details, and
                    // the answer is read back from Job.Params. "_result_" holds the choice and the
                    // presence of "_always_" means remember it.
                    Job.WaitForResume(lparams);
                    if (Job.Cancel)
                    {
                        return null;
                    }
                    lparams = Job.Params;
                    // Any answer other than Skip or Retry is treated as a broken protocol and
                    // thrown.
                    if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Retry")))
                    {
                        throw new Exception("Unexpected return value from Job, expecting status returnvalue!");
                    }
                    if (lparams["_result_"] == "Skip")
                    {
                        // Storing the remembered Skip in DefaultCredAction also affects CopyFile,
                        // CopyAttachmentFile and CheckDestination.
                        if (lparams.ContainsKey("_always_"))
                        {
                            DefaultCredAction = ConflictAction.Skip;
                        }
                        return null;
                    }

                    // invalidate credentials cache
                    CredentialCache.Remove(src.Id);
                }

                // check access correctness  
                BaseItem existingEntry;
                // On a clash, existingEntry is the entry with the same name (case-insensitive) and
                // newName a free "name (n)" alternative.
                if (!CanCreateEntry(parent, src.Name, false, out existingEntry, out newName))
                {
                    // conflict or no sufficent rights
                    bool existingEditable = false;
                    // Only another folder can be merged into. A clash with a file, or with the
                    // source folder itself, falls back to DefaultAction or plain Skip/Rename.
                    existingEditable = existingEntry is FolderItem && (existingEntry != src);

                    ConflictAction action = ConflictAction.NotSet;
                    // A remembered folder-merge answer wins. Otherwise DefaultAction applies. With
                    // neither set, the user is asked.
                    if (existingEditable && DefaultFolderUpdAction != ConflictAction.NotSet)
                    {
                        action = DefaultFolderUpdAction;
                    }
                    else if (DefaultAction != ConflictAction.NotSet)
                    {
                        action = DefaultAction;
                    }
                    else
                    {
                        // determine what to do in case of conflict
                        Dictionary<string, string> lparams = new Dictionary<string, string>();
                        lparams["_jobtype_"] = "Conflict";
                        lparams["_pitemid_"] = parent.Id;
                        lparams["_oitemid_"] = existingEntry.Id;
                        if (existingEditable)
                        {
                            lparams["_upd_"] = true.ToString();
                        }
                        lparams["_item_"] = src.Id;
                        lparams["_newname_"] = newName;
                        // "_upd_" tells the dialog that Update (merge) is allowed. Update is
                        // accepted as an answer either way.
                        Job.WaitForResume(lparams);
                        lparams = Job.Params;
                        if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Rename") && (lparams["_result_"] != "Update")))
                        {
                            throw new Exception("Unexpected return value from Job, expecting conflict resolution!");
                        }

                        if (lparams["_result_"] == "Skip")
                        {
                            action = ConflictAction.Skip;
                        }
                        else if (lparams["_result_"] == "Update")
                        {
                            action = ConflictAction.Update;
                        }
                        else
                        {
                            action = ConflictAction.Rename;
                        }

                        // An "always" answer is stored by clash kind. Merge-capable clashes update
                        // DefaultFolderUpdAction only.
                        if (lparams.ContainsKey("_always_"))
                        {
                            if (existingEditable)
                            {
                                DefaultFolderUpdAction = action;
                            }
                            else
                            {
                                DefaultAction = action;
                            }
                        }
                    }

                    if (action == ConflictAction.Skip)
                    {
                        return null;
                    }
                    if (action == ConflictAction.Update)
                    {
                        // Returning the existing folder makes EnterContainer push it, so the
                        // source's children are copied into it.
                        return existingEntry;
                    }
                    if (action == ConflictAction.Rename)
                    {
                        name = newName;
                    }
                }

                // create new name; clear All fields from info to prevent update of existing entry due to same discipline
                info.Name = name;
                info.Fields = null;
                // Passes the source folder info, with name and fields adjusted, to the actual
                // creation.
                return CopyFolderIntern(parent, src, info, opt);
            }
            catch (DMSException e)
            {
                Logging.WriteException(e);
                throw;
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Creates the folder through parent's connection and returns the new item, or null on Skip
        /// or Cancel. On failure it logs the error, asks the user with "UploadManyEntryErr" and
        /// repeats the creation as long as the answer is Retry.
        /// </summary>
        public BaseItem CopyFolderIntern(BaseItem parent, BaseItem src, FolderInfo fi, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            string newId;

            while (true)
            {
                string error = string.Empty;
                try
                {
                    newId = parent.Connection.CreateFolder(parent.Id, fi, opt);

                    // Copies the UI state of parent onto the new id right after creation. An
                    // exception here also counts as a failed attempt and leads to a retry of the
                    // creation.
                    Helper.CopyUIState(parent, newId);
                    break;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    error = e.Message;
                }

                // ask for action
                Dictionary<string, string> lparams = new Dictionary<string, string>();
                lparams["_jobtype_"] = "UploadManyEntryErr";
                lparams["_item_"] = src.Id;
                lparams["_newname_"] = fi.Name;
                lparams["_pitemid_"] = parent.Id;
                lparams["_error_"] = error;
                // Reached only after an exception, because success breaks out of the loop above.
                Job.WaitForResume(lparams);
                if (Job.Cancel)
                {
                    return null;
                }
                lparams = Job.Params;
                if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Retry")))
                {
                    throw new Exception("Unexpected return value from Job, expecting conflict resolution!");
                }
                // Skip returns null, and the caller then reports the folder as not entered.
                if (lparams["_result_"] != "Retry")
                {
                    return null;
                }
            }

            // The item is fetched by the new id so that the caller gets a full item to push as
            // Tail.
            BaseItem res = parent.Connection.GetItem(newId);
            UpdateProgress(src.Name);
            return res;
        }

        /// <summary>
        /// Copies one file, or one stored version when srcVersion is not Zero, into parent under
        /// name. It checks source rights, resolves a name clash by updating, renaming or skipping,
        /// and then streams the data with CopyFileIntern. NumFiles counts every call, including
        /// skips and cancels.
        /// </summary>
        public void CopyFile(BaseItem parent, FileItem src, string name, CKVersion srcVersion, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            NumFiles++;
            try
            {
                // Reading the source needs GetDataSource. Retry drops src's cache entry, which
                // the loop checks.
                while (!GetCredentials(src).Contains(Credential.GetDataSource))
                {
                    // An earlier "always skip" on a credential error returns before asking. Unlike
                    // the conflict Skip below, it adds nothing to Size.
                    if (DefaultCredAction == ConflictAction.Skip)
                    {
                        return;
                    }
                    // The item info is loaded only because the dialog needs src.DataInfo.Path.
                    if (!src.HasInfo)
                    {
                        src.UpdateInfo();
                    }

                    // ask for action
                    Dictionary<string, string> lparams = new Dictionary<string, string>();
                    lparams["_jobtype_"] = "CredItemErr";
                    lparams["_itemid_"] = src.Id;
                    lparams["_src_"] = src.DataInfo.Path;
                    lparams["_name_"] = name;
                    if (srcVersion != CKVersion.Zero)
                    {
                        // The version is sent as its three-component string, and only when a
                        // specific version is copied.
                        lparams["_version_"] = srcVersion.ToString(3);
                    }
                    Job.WaitForResume(lparams);
                    if (Job.Cancel)
                    {
                        return;
                    }
                    lparams = Job.Params;
                    if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Retry")))
                    {
                        throw new Exception("Unexpected return value from Job, expecting status returnvalue!");
                    }
                    if (lparams["_result_"] == "Skip")
                    {
                        if (lparams.ContainsKey("_always_"))
                        {
                            DefaultCredAction = ConflictAction.Skip;
                        }
                        return;
                    }

                    // invalidate credentials cache
                    CredentialCache.Remove(src.Id);
                }

                // check access correctness
                BaseItem existingEntry;
                string newName;
                // CanUpd depends only on the existing entry: it must be a FileItem with
                // SetDataSource rights, be editable, and not be locked by someone else.
                bool CanCreate = CanCreateEntry(parent, name, true, out existingEntry, out newName);
                bool CanUpd = CanUpdate(existingEntry);

                if (!CanCreate)
                {
                    // conflict or no sufficent rights
                    ConflictAction action = ConflictAction.NotSet;
                    // The remembered answer is taken from the pool that matches CanUpd. An
                    // updatable clash with only DefaultAction set still asks the user.
                    if (CanUpd && DefaultUpdAction != ConflictAction.NotSet)
                    {
                        action = DefaultUpdAction;
                    }
                    else if (!CanUpd && DefaultAction != ConflictAction.NotSet)
                    {
                        action = DefaultAction;
                    }
                    else
                    {
                        // determine what to do in case of conflict
                        Dictionary<string, string> lparams = new Dictionary<string, string>();
                        lparams["_jobtype_"] = "Conflict";
                        lparams["_oitemid_"] = existingEntry.Id;
                        lparams["_item_"] = src.Id;
                        if (srcVersion != CKVersion.Zero)
                        {
                            lparams["_version_"] = srcVersion.ToString(3);
                        }
                        lparams["_newname_"] = newName;
                        if (CanUpd)
                        {
                            lparams["_upd_"] = true.ToString();
                        }

                        Job.WaitForResume(lparams);
                        if (Job.Cancel)
                        {
                            return;
                        }
                        lparams = Job.Params;
                        if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Rename") && (lparams["_result_"] != "Update")))
                        {
                            throw new Exception("Unexpected return value from Job, expecting conflict resolution!");
                        }

                        if (lparams["_result_"] == "Skip")
                        {
                            action = ConflictAction.Skip;
                        }
                        else if ((CanUpd) && (lparams["_result_"] == "Update"))
                        {
                            action = ConflictAction.Update;
                        }
                        else
                        {
                            action = ConflictAction.Rename;
                        }

                        // Skip or Rename chosen "always" on an updatable clash is also stored for
                        // non-updatable clashes. Update is stored only for updatable ones.
                        if (lparams.ContainsKey("_always_"))
                        {
                            if (CanUpd)
                            {
                                DefaultUpdAction = action;
                                if (action != ConflictAction.Update)
                                {
                                    DefaultAction = action;
                                }
                            }
                            else
                            {
                                DefaultAction = action;
                            }
                        }
                    }

                    // Overwrites the existing file's data. newName is passed on so that UpdateFile
                    // can still copy under that name if the user picks Rename after an error.
                    if (action == ConflictAction.Update)
                    {
                        //update
                        UpdateFile(src, srcVersion, existingEntry, newName, opt);
                        return;
                    }

                    else if (action == ConflictAction.Skip)
                    {
                        if (!src.HasInfo)
                        {
                            src.UpdateInfo();
                        }

                        // A skipped file's size is still added so that the byte part of the
                        // progress can reach TotalSize.
                        Size += src.Size;
                        UpdateProgress(src.Name);
                        return;
                    }

                    else
                    {
                        // Rename: copy under the generated free name, for example "Report
                        // (2).pdf".
                        name = newName;
                    }
                }

                BaseItem versionItem = null;
                // A specific version is copied from the matching entry of the version list. If no
                // entry matches, a DMSException with "err_versionnotfound" is thrown, logged and
                // rethrown.
                if (srcVersion != CKVersion.Zero)
                {
                    var versions = src.Connection.GetVersions(src);
                    var versionInternal = versions.FirstOrDefault(a => a.Version == srcVersion);
                    if (versionInternal != null)
                    {
                        versionItem = versionInternal;
                    }
                    else
                    {
                        throw new DMSException(RequestResultType.GENERAL_ERROR_LOCALIZED, -1, "err_versionnotfound", null);
                    }
                }
                else
                {
                    versionItem = src;
                }

                // The destination name and the version are passed on unchanged for the stream copy
                // and its error dialog.
                CopyFileIntern(parent, versionItem, srcVersion, name, opt);
            }
            catch (DMSException e)
            {
                Logging.WriteException(e);
                throw;
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Copies the file referenced by an IActionItem: its name, rights and clash handling use
        /// FileName and FileId, while the data is read from src itself with the item's Version.
        /// NumFiles is counted before the type check, so a source that is not an IActionItem still
        /// counts.
        /// </summary>
        public void CopyAttachmentFile(BaseItem parent, BaseItem src)
        {
            NumFiles++;

            if (src is not IActionItem actionItem)
            {
                return;
            }

            try
            {
                string name = actionItem.FileName;
                // Credentials are checked on the referenced file id; Retry drops its cache entry.
                while (!GetCredentials(src.Connection, actionItem.FileId).Contains(Credential.GetDataSource))
                {
                    if (DefaultCredAction == ConflictAction.Skip)
                    {
                        return;
                    }
                    
                    // The referenced file's info is fetched only to show its path in the dialog.
                    FileDataInfo fileInfo = src.Connection.GetFile(actionItem.FileId);

                    // ask for action
                    Dictionary<string, string> lparams = new Dictionary<string, string>();
                    lparams["_jobtype_"] = "CredItemErr";
                    lparams["_itemid_"] = actionItem.FileId;
                    lparams["_src_"] = fileInfo.Path;
                    lparams["_name_"] = name;

                    if (actionItem.Version != CKVersion.Zero)
                    {
                        lparams["_version_"] = actionItem.Version.ToString(3);
                    }

                    Job.WaitForResume(lparams);
                    
                    if (Job.Cancel)
                    {
                        return;
                    }

                    lparams = Job.Params;

                    if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Retry")))
                    {
                        throw new Exception("Unexpected return value from Job, expecting status returnvalue!");
                    }

                    if (lparams["_result_"] == "Skip")
                    {
                        if (lparams.ContainsKey("_always_"))
                        {
                            DefaultCredAction = ConflictAction.Skip;
                        }

                        return;
                    }

                    // invalidate credentials cache
                    CredentialCache.Remove(actionItem.FileId);
                }

                // check access correctness
                BaseItem existingEntry;
                string newName;
                // The clash check uses the referenced file's name, not src.Name.
                bool CanCreate = CanCreateEntry(parent, actionItem.FileName, true, out existingEntry, out newName);
                bool CanUpd = CanUpdate(existingEntry);

                if (!CanCreate)
                {
                    // conflict or no sufficent rights
                    ConflictAction action = ConflictAction.NotSet;
                    if (CanUpd && DefaultUpdAction != ConflictAction.NotSet)
                    {
                        action = DefaultUpdAction;
                    }
                    else if (!CanUpd && DefaultAction != ConflictAction.NotSet)
                    {
                        action = DefaultAction;
                    }
                    else
                    {
                        // determine what to do in case of conflict
                        Dictionary<string, string> lparams = new Dictionary<string, string>();
                        lparams["_jobtype_"] = "Conflict";
                        lparams["_oitemid_"] = existingEntry.Id;
                        lparams["_item_"] = actionItem.FileId;
                        lparams["_itemName_"] = actionItem.FileName;

                        if (actionItem.Version != CKVersion.Zero)
                        {
                            lparams["_version_"] = actionItem.Version.ToString(3);
                        }

                        lparams["_newname_"] = newName;

                        if (CanUpd)
                        {
                            lparams["_upd_"] = true.ToString();
                        }

                        Job.WaitForResume(lparams);

                        if (Job.Cancel)
                        {
                            return;
                        }

                        lparams = Job.Params;
                        
                        if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Rename") && (lparams["_result_"] != "Update")))
                        {
                            throw new Exception("Unexpected return value from Job, expecting conflict resolution!");
                        }

                        if (lparams["_result_"] == "Skip")
                        {
                            action = ConflictAction.Skip;
                        }
                        else if ((CanUpd) && (lparams["_result_"] == "Update"))
                        {
                            action = ConflictAction.Update;
                        }
                        else
                        {
                            action = ConflictAction.Rename;
                        }

                        if (lparams.ContainsKey("_always_"))
                        {
                            if (CanUpd)
                            {
                                DefaultUpdAction = action;
                                if (action != ConflictAction.Update)
                                {
                                    DefaultAction = action;
                                }
                            }
                            else
                            {
                                DefaultAction = action;
                            }
                        }
                    }

                    // Uses the same decision rules as CopyFile. The update streams from the action
                    // item with its stored version.
                    if (action == ConflictAction.Update)
                    {
                        //update
                        UpdateFile(src, actionItem.Version, existingEntry, newName);
                        return;
                    }

                    if (action == ConflictAction.Skip)
                    {
                        // Skipped bytes count with the action item's size.
                        Size += actionItem.Size;
                        UpdateProgress(src.Name);
                        return;
                    }

                    else
                    {
                        name = newName;
                    }
                }

                // No version lookup is done here. src and its Version go straight to the stream
                // copy.
                CopyFileIntern(parent, src, actionItem.Version, name);
            }
            catch (DMSException e)
            {
                Logging.WriteException(e);
                throw;
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Streams src's data into a new file named name under parent, retrying on failure until
        /// the user skips, cancels or succeeds, and then reports progress once more. While the data
        /// flows, Size grows by every byte read from the pipe.
        /// </summary>
        public void CopyFileIntern(BaseItem parent, BaseItem src, CKVersion srcVersion, string name, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            while (true)
            {
                long currentSize = 0;
                string error = string.Empty;
                try
                {
                    // The pipe is filled on the dispatcher thread and drained by the upload. The
                    // proxy counts the bytes read through it.
                    var inputStream = new PipeStream(PIPESIZE);
                    var progressStream = new ProxyStream(inputStream);

                    DateTime lastUIUpdate = DateTime.Now;
                    // Runs on each read. currentSize keeps this attempt's bytes so that a retry
                    // can take them off Size again.
                    progressStream.ReadCallback += (c) =>
                    {
                        Size += c;
                        currentSize += c;
                        // Throttles UI updates to one per 200 ms or more of reading. For example,
                        // reads at 50, 120 and 230 ms after the last update send a report only at
                        // 230 ms.
                        if ((DateTime.Now - lastUIUpdate).TotalMilliseconds > 200)
                        {
                            UpdateProgress(src.Name);
                            lastUIUpdate = DateTime.Now;
                        }
                    };

                    Exception bgEx = null;
                    // Extraction is started before the upload so that the upload has data to read.
                    // An extraction error is stored in bgEx and the pipe is closed so that the
                    // upload's reads come to an end.
                    m_AsyncDispatcher.BeginInvoke(new Action(delegate ()
                    {
                        try
                        {
                            src.Connection.ExtractToStream(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, src, inputStream);
                        }
                        catch (Exception e)
                        {
                            bgEx = e;
                            // After an extraction failure the upload may still return a new id for
                            // incomplete data. The error is raised only after the id is recorded.
                            inputStream.Close();
                        }
                    }));

                    // Default metadata is built from the target folder's info and the new name.
                    var fields = DMSConnection.GetDefaultMetadata(Helper.GetFolderInfo(parent), name);

                    string newId;
                    try
                    {
                        // With EnforceCreateVersion the target is "newversion" instead of
                        // parent.Id, and the real parent is remembered in TmpFiles.
                        newId = parent.Connection.UploadNewFile(GetAsyncProgress(), EnforceCreateVersion ? "newversion" : parent.Id, progressStream, name, fields, opt);
                    }
                    finally
                    {
                        // The pipe is closed whether the upload returns or throws.
                        inputStream.Close();
                    }

                    // Recorded before bgEx is checked, so DoFinish also sees entries whose
                    // extraction failed.
                    if (EnforceCreateVersion)
                    {
                        TmpFiles.Add(newId, parent.Id);
                    }

                    // Wraps the extraction error with a localized message. The catch below then
                    // turns it into the "UploadEntryErr" dialog.
                    if (bgEx != null)
                    {
                        throw new InvalidOperationException(tr._("exc_inside", bgEx.Message), bgEx);
                    }

                    break;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    error = e.Message;
                }

                // ask for action
                Dictionary<string, string> lparams = new Dictionary<string, string>();
                lparams["_jobtype_"] = "UploadEntryErr";
                lparams["_item_"] = src.Id;
                if (srcVersion != CKVersion.Zero)
                {
                    lparams["_version_"] = srcVersion.ToString(3);
                }
                lparams["_newname_"] = name;
                lparams["_pitemid_"] = parent.Id;
                lparams["_error_"] = error;
                // Reached only after an exception. Cancel and Skip both leave the loop, and Retry
                // starts a new pipe and a new extraction.
                Job.WaitForResume(lparams);
                if (Job.Cancel)
                {
                    break;
                }
                lparams = Job.Params;
                if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Retry")))
                {
                    throw new Exception("Unexpected return value from Job, expecting conflict resolution!");
                }
                if (lparams["_result_"] != "Retry")
                {
                    break;
                }
                // For example, if 300 000 bytes were counted before the failure, Size drops by 300
                // 000 so the retry does not count them twice.
                Size -= currentSize;
            }

            // Sent once after success, Skip or Cancel. An unexpected dialog answer throws instead.
            UpdateProgress(src.Name);
        }

        /// <summary>
        /// Folder links are never copied. The user is told through a "ReconnectLink" pause, and the
        /// only accepted answer is Skip. NumLinks counts the link even so, and parent is not used.
        /// </summary>
        public void CopyFolderLink(BaseItem parent, FolderLinkItem src)
        {
            NumLinks++;
            try
            {
                // After an "always" Skip, later folder links return without pausing the job.
                if (DefaultFolderLinkAction == ConflictAction.Skip)
                {
                    return;
                }

                if (!src.Source.HasInfo)
                {
                    src.Source.UpdateInfo();
                }

                // ask for action
                Dictionary<string, string> lparams = new Dictionary<string, string>();
                lparams["_jobtype_"] = "ReconnectLink";
                lparams["_item_"] = src.Id;
                lparams["_name_"] = src.Name;
                Job.WaitForResume(lparams);
                if (Job.Cancel)
                {
                    return;
                }
                lparams = Job.Params;
                // Any result other than Skip, including a missing one, throws.
                if (!lparams.ContainsKey("_result_") || (lparams["_result_"] != "Skip"))
                {
                    throw new Exception("Unexpected return value from Job, expecting status returnvalue!");
                }
                if ((lparams["_result_"] == "Skip") && (lparams.ContainsKey("_always_")))
                {
                    DefaultFolderLinkAction = ConflictAction.Skip;
                }
                return;
            }
            catch (DMSException e)
            {
                Logging.WriteException(e);
                throw;
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// Either skips a file link, adding its size to Size, or converts it into a real copy of
        /// the linked file through CopyFile. The choice comes from DefaultFileLinkAction or from a
        /// "ConvertLink" pause answered with Skip or Convert.
        /// </summary>
        public void CopyFileLink(BaseItem parent, FileLinkItem src)
        {
            NumLinks++;
            try
            {
                if (!src.Source.HasInfo)
                {
                    src.Source.UpdateInfo();
                }

                // A remembered Skip still adds the link's size so that the byte progress stays
                // complete.
                if (DefaultFileLinkAction == ConflictAction.Skip)
                {
                    Size += src.Size;
                    return;
                }

                // A remembered Copy jumps straight to converting without asking.
                if (DefaultFileLinkAction == ConflictAction.NotSet)
                {
                    // ask for action
                    Dictionary<string, string> lparams = new Dictionary<string, string>();
                    lparams["_jobtype_"] = "ConvertLink";
                    lparams["_item_"] = src.Id;
                    lparams["_name_"] = src.Name;
                    Job.WaitForResume(lparams);
                    if (Job.Cancel)
                    {
                        return;
                    }
                    lparams = Job.Params;
                    if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Convert")))
                    {
                        throw new Exception("Unexpected return value from Job, expecting status returnvalue!");
                    }
                    if (lparams["_result_"] == "Skip")
                    {
                        if (lparams.ContainsKey("_always_"))
                        {
                            DefaultFileLinkAction = ConflictAction.Skip;
                        }
                        Size += src.Size;
                        return;
                    }
                    else
                    {
                        // Convert with "always" is stored as Copy. Without "always" only this link
                        // is converted.
                        if (lparams.ContainsKey("_always_"))
                        {
                            DefaultFileLinkAction = ConflictAction.Copy;
                        }
                    }
                }
                
                NumFiles--; // revert increment by CopyFile function
                             // CopyFile is already calling CanCreateEntry and all necessary stuff
                CopyFile(parent, (FileItem)src.Source, src.Source.Name, CKVersion.Zero);
            }
            catch (DMSException e)
            {
                Logging.WriteException(e);
                throw;
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                throw;
            }
        }

        /// <summary>
        /// The same pipe, retry and TmpFiles logic as CopyFileIntern, except that the upload always
        /// uses the connection's default options.
        /// </summary>
        public void CopyLinkIntern(BaseItem parent, BaseItem src, CKVersion srcVersion, string name)
        {
            while (true)
            {
                long currentSize = 0;
                string error = string.Empty;
                try
                {
                    var inputStream = new PipeStream(PIPESIZE);
                    var progressStream = new ProxyStream(inputStream);

                    DateTime lastUIUpdate = DateTime.Now;
                    progressStream.ReadCallback += (c) =>
                    {
                        Size += c;
                        currentSize += c;
                        if ((DateTime.Now - lastUIUpdate).TotalMilliseconds > 200)
                        {
                            UpdateProgress(src.Name);
                            lastUIUpdate = DateTime.Now;
                        }
                    };

                    Exception bgEx = null;
                    m_AsyncDispatcher.BeginInvoke(new Action(delegate ()
                    {
                        try
                        {
                            src.Connection.ExtractToStream(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, src, inputStream);
                        }
                        catch (Exception e)
                        {
                            bgEx = e;
                            inputStream.Close();
                        }
                    }));

                    var fields = DMSConnection.GetDefaultMetadata(Helper.GetFolderInfo(parent), name);

                    string newId;
                    try
                    {
                        newId = parent.Connection.UploadNewFile(GetAsyncProgress(), EnforceCreateVersion ? "newversion" : parent.Id, progressStream, name, fields);
                    }
                    finally
                    {
                        inputStream.Close();
                    }

                    if (EnforceCreateVersion)
                    {
                        TmpFiles.Add(newId, parent.Id);
                    }

                    if (bgEx != null)
                    {
                        throw new InvalidOperationException(tr._("exc_inside", bgEx.Message), bgEx);
                    }

                    break;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    error = e.Message;
                }

                // ask for action
                Dictionary<string, string> lparams = new Dictionary<string, string>();
                lparams["_jobtype_"] = "UploadEntryErr";
                lparams["_item_"] = src.Id;
                if (srcVersion != CKVersion.Zero)
                {
                    lparams["_version_"] = srcVersion.ToString(3);
                }
                lparams["_newname_"] = name;
                lparams["_pitemid_"] = parent.Id;
                lparams["_error_"] = error;
                Job.WaitForResume(lparams);
                if (Job.Cancel)
                {
                    break;
                }
                lparams = Job.Params;
                if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Retry")))
                {
                    throw new Exception("Unexpected return value from Job, expecting conflict resolution!");
                }
                if (lparams["_result_"] != "Retry")
                {
                    break;
                }
                Size -= currentSize;
            }

            UpdateProgress(src.Name);
        }

        /// <summary>
        /// Overwrites dst's data with src's content while holding a lock on dst. On failure the
        /// "EditEntryErr" dialog offers Retry, Skip, or Rename, which copies the data as a new file
        /// named newName into dst's parent. Success returns directly, so the only progress reports
        /// then are the throttled ones from the read callback.
        /// </summary>
        public void UpdateFile(BaseItem src, CKVersion srcVersion, BaseItem dst, string newName, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            while (true)
            {
                long currentSize = 0;
                string error = string.Empty;
                try
                {
                    // The lock is released when the block is left, on success as well as before
                    // the error dialog.
                    using (dst.Connection.AcquireLock(dst.Id))
                    {
                        var inputStream = new PipeStream(PIPESIZE);
                        var progressStream = new ProxyStream(inputStream);

                        DateTime lastUIUpdate = DateTime.Now;
                        progressStream.ReadCallback += (c) =>
                        {
                            Size += c;
                            currentSize += c;
                            if ((DateTime.Now - lastUIUpdate).TotalMilliseconds > 200)
                            {
                                UpdateProgress(src.Name);
                                lastUIUpdate = DateTime.Now;
                            }
                        };

                        Exception bgEx = null;
                        // Same producer as in CopyFileIntern: extraction fills the pipe on the
                        // dispatcher thread, and on failure the pipe is closed so the update's
                        // reads end.
                        m_AsyncDispatcher.BeginInvoke(new Action(delegate ()
                        {
                            try
                            {
                                src.Connection.ExtractToStream(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, src, inputStream);
                            }
                            catch (Exception e)
                            {
                                bgEx = e;
                                inputStream.Close();
                                return;
                            }
                        }));

                        try
                        {
                            dst.Connection.UpdateFile(GetAsyncProgress(), dst.Id, progressStream, opt);
                        }
                        finally
                        {
                            // Here the proxy stream is closed rather than the pipe, whether the
                            // update returns or throws.
                            progressStream.Close();
                        }

                        if (bgEx != null)
                        {
                            throw new InvalidOperationException(tr._("exc_inside", bgEx.Message), bgEx);
                        }
                    }

                    // Reached only when both the update and the extraction succeeded.
                    return;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    error = e.Message;
                }

                // ask for action
                Dictionary<string, string> lparams = new Dictionary<string, string>();
                lparams["_jobtype_"] = "EditEntryErr";
                lparams["_item_"] = src.Id;
                if (srcVersion != CKVersion.Zero)
                {
                    lparams["_version_"] = srcVersion.ToString(3);
                }
                lparams["_uptodateid_"] = dst.Id;
                lparams["_pitemid_"] = dst.Parent.Id;
                lparams["_newname_"] = newName;
                lparams["_error_"] = error;
                Job.WaitForResume(lparams);
                if (Job.Cancel)
                {
                    break;
                }
                lparams = Job.Params;
                // Unlike the other error dialogs, Rename is an accepted answer here.
                if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Rename") && (lparams["_result_"] != "Retry") && (lparams["_result_"] != "Skip")))
                {
                    throw new Exception("Unexpected return value from Job, expecting conflict resolution!");
                }

                // Rename hands over to CopyFileIntern, which runs its own retry loop and final
                // progress report.
                if (lparams["_result_"] == "Rename")
                {
                    CopyFileIntern(dst.Parent, src, srcVersion, newName, opt);
                    return;
                }
                if (lparams["_result_"] != "Retry")
                {
                    break;
                }
                // Takes the failed attempt's bytes off Size before retrying.
                Size -= currentSize;
            }
            UpdateProgress(src.Name);
        }

        /// <summary>
        /// Returns true when no sibling of any type under parent has the same name, compared
        /// case-insensitively with the invariant culture. Otherwise it returns false with
        /// existingEntry set to the first same-named sibling and newName set to a free "name (n)".
        /// A null child list counts as no clash. isFile only affects how the new name treats an
        /// extension.
        /// </summary>
        public bool CanCreateEntry(BaseItem parent, string name, bool isFile, out BaseItem existingEntry, out string newName)
        {
            //get all brothers
            existingEntry = null;
            newName = null;

            // The children are fetched uncached, so entries created earlier in the same run are
            // also seen.
            var entries = parent.Connection.GetItemsNonCached(parent, new Type[] { typeof(FileItem), typeof(FolderItem) }, true);
            if (entries is null)
            {
                return true;
            }
            
            //check existance and rights for new name
            if (entries.All(a => !a.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }

            // For example, with "report.PDF" already present, copying "Report.pdf" clashes. If the
            // matching entry is not a FileSystemEntryItem, existingEntry stays null.
            foreach (BaseItem entry in entries)
            {
                if (entry.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    existingEntry = entry as FileSystemEntryItem;
                    break;
                }
            }

            //generate new name
            newName = GenNewName(name, isFile, entries);

            return false;
        }

        /// <summary>
        /// An entry can be overwritten only when it is a FileItem, its credentials include
        /// SetDataSource, it is not locked by another user, and CanEdit is true. A null entry gives
        /// false.
        /// </summary>
        public bool CanUpdate(BaseItem existingEntry)
        {
            if (existingEntry is null || existingEntry is not FileItem)
            {
                return false;
            }

            FileItem e = (FileItem)existingEntry;
            // The item's data is loaded before its credentials, lock and edit flags are read.
            Helper.EnsureHasData(e);
            if (existingEntry is not ICredentialItem || !(existingEntry as ICredentialItem).Credentials.Contains(Credential.SetDataSource))
            {
                return false;
            }

            // A lock the current user owns does not block the update.
            if ((e.Locked && !e.OwnLock) || !e.CanEdit)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds "name (n)" with n counting up from 2, or from one past an existing "(n)" suffix.
        /// Example: "Report (3).pdf" becomes "Report (4).pdf" if that name is free. For files the
        /// extension stays after the number.
        /// </summary>
        /// <summary>A name with a copy counter: "name (n)".</summary>
        private static Regex CopyRegExp() => new Regex(@"^(?<name>.+) \((?<num>[0-9]+)\)$");

        /// <summary>
        /// Returns the first free name of the form "base (n)ext", comparing names
        /// case-insensitively with the current culture. For example, "Report.pdf" gives "Report
        /// (2).pdf", or "Report (3).pdf" if "(2)" is taken. For folders the whole name is the base,
        /// so "Docs.v2" gives "Docs.v2 (2)". A null list returns the first candidate.
        /// </summary>
        public static string GenNewName(string name, bool isFile, IEnumerable<BaseItem> existingItems)
        {
            Regex expression = CopyRegExp();

            string currentName = string.Empty;
            string oldName = name;
            string oldExt = string.Empty;
            if (isFile)
            {
                // Only file names are split. The extension, including its dot, is appended after
                // the counter.
                oldName = System.IO.Path.GetFileNameWithoutExtension(name);
                oldExt = System.IO.Path.GetExtension(name);
            }
            int index = 2;

            // An existing " (n)" suffix is continued. For example, "Report (3)" has base "Report"
            // and starts at index 4. A number too large for an int makes Convert.ToInt32 throw an
            // OverflowException.
            Match match = expression.Match(oldName);
            if (match.Success)
            {
                index = Convert.ToInt32(match.Groups["num"].Value);
                oldName = match.Groups["name"].Value;
                index++;
            }

            // Each pass builds one candidate and scans the list. A hit increases index and starts
            // a new pass.
            while (true)
            {
                int currentIndex = index;
                currentName = oldName + " (" + index.ToString() + ")" + oldExt;
                if (existingItems != null)
                {
                    foreach (BaseItem existingItem in existingItems)
                    {
                        if (currentName.Equals(existingItem.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            index++;
                            break;
                        }
                    }
                }

                // An unchanged index means the candidate matched no existing name.
                if (currentIndex == index)
                {
                    break;
                }
            }

            return currentName;
        }

        /// <summary>
        /// Returns true once the current Tail folder grants EditInfoEdit. Otherwise it pauses with
        /// "CredTargetFolderErr" and the destination path, and loops on Retry after dropping Tail's
        /// cached rights. Skip (remembered or chosen) and Cancel return false.
        /// </summary>
        public bool CheckDestination()
        {
            while (true)
            {
                if (GetCredentials(Tail).Contains(Credential.EditInfoEdit))
                {
                    return true;
                }
                if (DefaultCredAction == ConflictAction.Skip)
                {
                    return false;
                }

                // ask for action
                Dictionary<string, string> lparams = new Dictionary<string, string>();
                lparams["_jobtype_"] = "CredTargetFolderErr";
                lparams["_itemid_"] = Tail.Id;
                lparams["_path_"] = CurrentDestinationPath;
                Job.WaitForResume(lparams);
                if (Job.Cancel)
                {
                    return false;
                }
                lparams = Job.Params;
                if (!lparams.ContainsKey("_result_") || ((lparams["_result_"] != "Skip") && (lparams["_result_"] != "Retry")))
                {
                    throw new Exception("Unexpected return value from Job, expecting status returnvalue!");
                }
                if (lparams["_result_"] == "Skip")
                {
                    if (lparams.ContainsKey("_always_"))
                    {
                        DefaultCredAction = ConflictAction.Skip;
                    }
                    return false;
                }

                // invalidate credentials cache
                CredentialCache.Remove(Tail.Id);
            }
        }
        #endregion

        #region Job
        /// <summary>
        /// Sends counters, paths and the current element name to the job, together with a combined
        /// progress value in which each folder, file and link weighs 100 units on top of the raw
        /// byte count.
        /// </summary>
        public void UpdateProgress(string currentElement)
        {
            Dictionary<string, string> lparams = new Dictionary<string, string>();
            lparams["_currentelem_"] = CurrentPath;
            lparams["_element_"] = currentElement;
            lparams["_src_"] = SourcePath;
            lparams["_dst_"] = DestinationPath;

            lparams["_files_"] = NumFiles.ToString();
            lparams["_dirs_"] = NumFolders.ToString();
            lparams["_links_"] = NumLinks.ToString();
            lparams["_size_"] = Size.ToString();

            lparams["_totalfiles_"] = TotalFiles.ToString();
            lparams["_totaldirs_"] = TotalFolders.ToString();
            lparams["_totallinks_"] = TotalLinks.ToString();
            lparams["_totalsize_"] = TotalSize.ToString();
            // For example, 1 folder and 2 files done with 5 000 bytes gives 300 + 5 000 = 5 300.
            // With totals of 1 folder, 3 files and 10 000 bytes the total is 400 + 10 000 = 10
            // 400.
            long val = ((NumFolders + NumFiles + NumLinks) * 100) + Size;
            long total = ((TotalFolders + TotalFiles + TotalLinks) * 100) + TotalSize;
            // "Convert" is passed on with every progress report, whatever kind of item is being
            // handled.
            Job.NotifyProgress(val, total, "Convert", lparams);
        }
        #endregion
    }
}
