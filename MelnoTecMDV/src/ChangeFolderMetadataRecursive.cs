/*
 * Walks the folder tree below a parent item and copies the field definitions and filename regex of
 * one source folder onto each descendant folder. Each container it enters is locked, reloaded,
 * compared and saved through ChangeMetadataIncludingQueries, ChangeMetadataIfNecessary and
 * MetadataToBeApplied; the source folder itself is not rewritten. The worker publishes a halt
 * request with WaitForResume and reads the answer from Job.Params in three cases: a change would
 * drop a field or the regex, locking, loading or saving fails, or a folder with children lacks the
 * Delete credential. Apply-to-all answers persist in m_del and m_canceled for the instance's
 * lifetime, so a caller that reuses one instance across several parents keeps them, along with
 * NumFolders and the credential cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Win32;

using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using TorroNix.SystemItems;

namespace TorroNix
{
    class ChangeFolderMetadataRecursive : RecursiveDBJob
    {
        #region Type definitions
        /// <summary>
        /// Answers to a conflict prompt. NotSet is only the value before the answer is parsed.
        /// </summary>
        public enum ConflictAction
        {
            Skip,
            Retry,
            NotSet
        }

        /// <summary>
        /// Answers to the field-removal prompt. Delete means applying the new fields even though
        /// some existing ones are dropped.
        /// </summary>
        public enum DeleteAction
        {
            Skip,
            Delete,
            NotSet
        }
        #endregion

        #region Member variables
        /// <summary>
        /// The source folder. Its fields and regex are copied onto descendants, and its Id marks
        /// the container that is not rewritten.
        /// </summary>
        private FolderInfo m_folderInfo;

        /// <summary>
        /// Benutzerentscheidung
        /// </summary>
        private DeleteAction m_del = DeleteAction.NotSet;

        /// <summary>
        /// Set when the user skips a conflict with apply-to-all. From then on, failures and missing
        /// rights are skipped without prompting.
        /// </summary>
        private bool m_canceled;
        private SystemConnection m_conn;
        private int m_nums;
        private int m_tots;

        /// <summary>
        /// Credentials per item id, filled lazily by GetCredentials and refreshed by
        /// ContainerChildren.
        /// </summary>
        public Dictionary<string, Credential[]> m_credCache = new Dictionary<string, Credential[]>();
        #endregion

        #region Constructor
        public ChangeFolderMetadataRecursive()
        {
            Types = new Type[] { typeof(FolderItem) };
        }
        #endregion

        #region Properties
        public FolderInfo ParentInfo
        {
            get { return m_folderInfo; }
            set { m_folderInfo = value; }
        }
        #endregion

        private void GetParamInfo(out FolderField[] p)
        {
            // Copies only the array. The FolderField objects are shared with the source folder, so
            // the FolderId writes in MetadataToBeApplied land on those same objects.
            p = new FolderField[m_folderInfo.Fields.Length];
            m_folderInfo.Fields.CopyTo(p, 0);
        }

        private string GetParamRegex()
        {
            return m_folderInfo.GetFilenameRegex();
        }

        public SystemConnection Connection
        {
            get { return m_conn; }
            set { m_conn = value; }
        }

        public Dictionary<string, Credential[]> CredentialCache
        {
            get { return m_credCache; }
        }

        /// <summary>
        /// Also publishes an initial progress step with an empty folder name before the walk
        /// starts.
        /// </summary>
        public override bool BeginIteration()
        {
            // we accept only folder and server as parent object
            if (!(this.Parent is FolderItem) && !(this.Parent is PACItem) && !(this.Parent is ServerItem))
                return false;
            JobNotifyContainer(string.Empty);
            return base.BeginIteration();
        }

        // BaseItem is actually target and not parent
        public override bool EnterContainer(BaseItem entry)
        {
            if (entry == null)
                return false;

            // enter all containers within selected folders
            if (!(entry is FolderItem) && !(entry is PACItem) && !(this.Parent is ServerItem))
                return false;
            
            // alright, we're in!
            this.NumFolders++;

            // apply current settings to entry
            // must check query flags!
            bool next = true;
            int nchilds = 0; // number of direct child entries in entry (for thep toplevel folders this is already available via this.NumFolder)
            // do query data change parent item if no data change is pending
            if (entry.Id != m_folderInfo.Id)
                next = ChangeMetadataIncludingQueries(entry, out nchilds);
            else
                nchilds = this.NumFolders;

            // The rights check runs only for containers that passed the change step and have
            // children. The loop repeats while the user answers Retry. Skip or an earlier
            // apply-to-all skip leaves ok false, so false is returned.
            if (next && nchilds > 0)
            {
                bool redo = true;
                bool ok = false;
                while (redo)
                {
                    redo = false;
                    ok = HasSufficientRights(entry);
                    if (!ok && !m_canceled)
                    {
                        redo = PromptForConflicts(entry, null);
                    }
                }
                return ok;
            }
            return next;
        }

        public override void LeaveContainer(BaseItem entry)
        {
            // No need for something here
        }

        /// <summary>
        /// Only ids already in the cache are reloaded. Children that are not cached still load
        /// lazily on first use.
        /// </summary>
        public override void ContainerChildren(IEnumerable<BaseItem> entries)
        {
            //Refresh cached credentials
            foreach (FolderItem item in entries.Where(a => (a is FolderItem) && CredentialCache.ContainsKey(a.Id)))
                CredentialCache[item.Id] = item.Connection.GetCredentials(item.Id);
        }

        private Credential[] GetCredentials(BaseItem a)
        {
            if (!CredentialCache.ContainsKey(a.Id))
                CredentialCache[a.Id] = a.Connection.GetCredentials(a.Id);
            return CredentialCache[a.Id];
        }

        /// <summary>
        /// For example, Path "A/B" gives "A/B" plus DokuConstants.Slash, a null Path gives just
        /// Name, and null data gives an empty string.
        /// </summary>
        private string GetFolderPath(FolderInfo data)
        {
            string folderPath = string.Empty;
            if (data != null)
            {
                if (data.Path != null)
                {
                    folderPath = data.Path;
                    if (!folderPath.EndsWith(DokuConstants.Slash))
                        folderPath += DokuConstants.Slash;
                }
                else
                    folderPath += data.Name;
            }
            return folderPath;
        }

        // this function will handle access conflicts
        // it needs a general "ignore" flag to keep users amused
        private bool ChangeMetadataIncludingQueries(BaseItem a, out int numEntries)
        {
            numEntries = 0;
            bool redo = false;
            // Each pass locks the item, reloads its folder info and applies the change. The first
            // success returns directly from inside the lock.
            do
            {
                string error = string.Empty;
                try
                {
                    using (a.Connection.AcquireLock(a.Id, false))
                    {
                        FolderInfo fi = this.Connection.GetFolder(a.Id);
                        // This child count goes back to EnterContainer, which skips the rights
                        // check when it is 0.
                        numEntries = fi.NumFolders;

                        JobNotifyContainer(this.GetFolderPath(fi));

                        FolderField[] other;
                        // A fresh array for each folder, so assigning it to fi.Fields does not
                        // replace the source folder's array.
                        this.GetParamInfo(out other);
                        string regex = this.GetParamRegex();
                        return this.ChangeMetadataIfNecessary(fi, other, regex);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while locking, loading, comparing or saving becomes a conflict
                    // prompt that carries the exception message.
                    Logging.WriteException(ex);
                    error = ex.Message;
                }

                // After an apply-to-all skip, failures end here without asking the user.
                if (m_canceled)
                    return false;

                // Retry loops to try again. Skip, or an exception with an empty message, ends the
                // loop with false, and EnterContainer then returns false.
                if (!string.IsNullOrEmpty(error))
                    redo = PromptForConflicts(a, error);
            }
            while (redo);

            return false;
        }

        // Check inconsistency in affected string and constraint parameter definitions
        private bool HasMetadataChanged(FolderInfo fi, string regex, FolderField[] constraint, FolderField[] current)
        {
            // Removing the regex counts as a removal even when every field survives.
            if (!string.IsNullOrEmpty(fi .GetFilenameRegex() ) && string.IsNullOrEmpty(regex))
                return true; // tried to delete that string

            bool exist;
            // check for missing or othered parameters
            foreach (FolderField cp in constraint)
            {
                // A field counts as dropped when no source field has the same FieldId, and added
                // source fields never trigger the prompt. For example, folder fields 1,2,3 against
                // source 1,2 gives true because of 3, while folder 1,2 against source 1,2,4 gives
                // false.
                exist = false;
                foreach (FolderField ep in current)
                {
                    if (cp.FieldId == ep.FieldId)
                    {
                        exist = true;
                        break; // inner loop
                    }
                }
                if (!exist)
                    return true;
            }

            // detect no changes at all
            return false;
        }

        // returns the parameter array to use
        private FolderField[] MetadataToBeApplied(FolderInfo fi, string regex, FolderField[] constraint, FolderField[] current, out bool ok)
        {
            ok = true;
            // Only removals need confirmation. Otherwise ok stays true and the source fields are
            // applied.
            if (HasMetadataChanged(fi, regex, constraint, current))
                ok = PromptForDelete(fi);

            if (ok)
            {
                // assign folder id
                foreach (FolderField fp in current)
                {
                    fp.FolderId = fi.Id;
                }
                return current;
            }

            return constraint; //Dont use new id - As we do not modify now => access denied can do this
        }

        private bool ChangeMetadataIfNecessary(FolderInfo fi, FolderField[] current, string regex)
        {
            bool ok;
            // If the prompt is refused, fi.Fields gets its own array back and nothing is saved.
            fi.Fields = MetadataToBeApplied(fi, regex, fi.Fields, current, out ok);
            if (!ok)
                return false;

            // The regex and the fields are saved together in one ModifyFolder call.
            fi.SetFilenameRegex(regex);
            Connection.ModifyFolder(fi, FileSystemEditOptions.None);

            return true;
        }

        private bool HasSufficientRights(BaseItem a)
        {
            if (a == null)
                return false;

            // Credentials are looked up by Id after the item's data is ensured. A null list counts
            // as insufficient.
            Helper.EnsureHasData(a);
            Credential[] creds = GetCredentials(a);
            if (creds == null || !creds.Contains(Credential.Delete))
                return false;

            return true;
        }

        /// <summary>
        /// Publishes a halt request and blocks until it is answered. Returns true only for Retry,
        /// and false when the job was cancelled while waiting.
        /// </summary>
        private bool PromptForConflicts(BaseItem a, string error)
        {
            ConflictAction action = ConflictAction.NotSet;

            Dictionary<string, string> aarg = new Dictionary<string, string>();
            // indicator for modified folder
            if (!string.IsNullOrEmpty(error))
            {
                // A non-empty error marks a failed attempt (conflict). No error marks a rights
                // problem (changed).
                aarg["Message"] = error;
                aarg["Action"] = NotifyJobEvent.RecursiveContainerConflict;
            }
            else
                aarg["Action"] = NotifyJobEvent.RecursiveContainerChanged;

            // The folder path is best effort. Lookup failures are ignored, and a loaded DataInfo
            // path replaces the looked-up one.
            try
            {
                FolderInfo fi2 = this.Connection.GetFolder(a.Id);
                aarg["FolderPath"] = fi2.Path;
            }
            catch (Exception)
            { }
            aarg["Name"] = a.Name;
            if (a is FolderItem && (a as FolderItem ).DataInfo != null)
            {
                aarg["FolderPath"] = (a as FolderItem).DataInfo.Path;
            }
            
            // Next iteration step can be displayed after a wait
            this.Job.WaitForResume(aarg);

            if (this.Job.Cancel)
                return false;

            // The answer replaces the request dictionary.
            aarg = this.Job.Params;

            // Only Skip and Retry are valid answers. Anything else throws, and since no caller
            // here catches it, the exception leaves the walker.
            if (!aarg.ContainsKey(NotifyJobEvent.CondArgAction)
                || (aarg[NotifyJobEvent.CondArgAction] != NotifyJobEvent.ActionSkip
                && aarg[NotifyJobEvent.CondArgAction] != NotifyJobEvent.ActionRetry))
            {
                throw new Exception("JS script error!");
            }

            if (aarg[NotifyJobEvent.CondArgAction] == NotifyJobEvent.ActionSkip)
                action = ConflictAction.Skip;
            else if (aarg[NotifyJobEvent.CondArgAction] == NotifyJobEvent.ActionRetry)
                action = ConflictAction.Retry;
            else
                action = ConflictAction.Skip; // Something baaaad happend....

            bool retr = action == ConflictAction.Retry;
            // Apply-to-all is honoured only together with Skip. A Retry answer with the flag is
            // not remembered.
            if (action != ConflictAction.Retry)
            {
                // Check for apply all
                if (aarg.ContainsKey(NotifyJobEvent.CondArgApplyToAll))
                {
                    this.m_canceled = true;
                }
            }
            return retr;
        }

        private bool PromptForDelete(FolderInfo fi)
        {
            // A remembered apply-to-all answer short-circuits the prompt.
            DeleteAction del = m_del;
            if (del == DeleteAction.NotSet)
            {
                Dictionary<string, string> aarg = new Dictionary<string, string>();
                aarg["Action"] = NotifyJobEvent.RecursiveContainerDeleted;
                aarg["Name"] = fi.Name;
                aarg["FolderPath"] = fi.Path;

                // Next iteration step can be displayed after a wait
                this.Job.WaitForResume(aarg);

                if (this.Job.Cancel)
                    return false;

                aarg = this.Job.Params;

                if (!aarg.ContainsKey(NotifyJobEvent.CondArgAction)
                    || (aarg[NotifyJobEvent.CondArgAction] != NotifyJobEvent.ActionSkip
                    && aarg[NotifyJobEvent.CondArgAction] != NotifyJobEvent.ActionIgnore))
                {
                    throw new Exception("JS script error!");
                }

                // Ignore means carrying on with the new fields, which is DeleteAction.Delete.
                if (aarg[NotifyJobEvent.CondArgAction] == NotifyJobEvent.ActionSkip)
                    del = DeleteAction.Skip;
                else if (aarg[NotifyJobEvent.CondArgAction] == NotifyJobEvent.ActionIgnore)
                    del = DeleteAction.Delete;
                else
                    del = DeleteAction.Skip; // Something baaaad happend....

                // Check for apply all
                if (aarg.ContainsKey(NotifyJobEvent.CondArgApplyToAll))
                {
                    // Only apply-to-all answers are remembered. Without the flag, the next folder
                    // with removals asks again.
                    m_del = del;
                }
            }
            // reply for delete entry?
            return (del == DeleteAction.Delete);
        }

        /// <summary>
        /// Publishes the progress step that GetProgressLines renders. The counts travel both as
        /// numeric progress values and as string arguments.
        /// </summary>
        private void JobNotifyContainer(string currentFolder)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();

            args[NotifyJobEvent.CondArgCurrentFolder] = currentFolder;
            args[NotifyJobEvent.CondArgNumFolders] = NumFolders.ToString();
            args[NotifyJobEvent.CondArgTotalFolders] = TotalFolders.ToString();

            long num = NumFolders;
            long tot = TotalFolders;
            this.Job.NotifyProgress(num, tot, NotifyJobEvent.RecursiveContainerChanged, args);
        }

        #region Properties
        /// <summary>
        /// Incremented in EnterContainer for each accepted container. The caller sets it to 0
        /// before the walk.
        /// </summary>
        public int NumFolders
        {
            get { return m_nums; }
            set { m_nums = value; }
        }

        public int TotalFolders
        {
            get { return m_tots; }
            set { m_tots = value; }
        }
        #endregion
    }
}
