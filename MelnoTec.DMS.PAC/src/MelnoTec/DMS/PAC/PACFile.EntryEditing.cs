/*
 * Implements the archive's write operations: creating folders, files and links; changing file
 * metadata and subfile links; archiving files; uploading new file content; deleting file entries;
 * and removing links. Each public method that changes the archive first rejects a read-only
 * archive. It then validates and updates the shared Entries, Folders, Files and MetaFields
 * dictionaries inside a PACTransaction, appends a journal entry, and calls CommitTransaction as
 * the last step of the using block. Change events are captured as closures in a postTr list, or as
 * one PACEntryEventArgs, and are raised only after the block ends, followed by SetModified(true).
 * Uploads hash the stream to a temporary file outside the transaction and apply the resulting file
 * action inside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;


namespace MelnoTec.DMS.PAC
{
    public partial class PACFile : IDisposable, IPacArchive
    {
        // = Folder ====================================================
        #region Folder

        /// <summary>
        /// Creates a new folder.
        /// </summary>
        public string CreateFolder(string parent, string name, PacFolderField[] fields = null, PacStringKeyValue[] configuration = null)
        //=====================================================================
        {
            if (ReadOnly)
            {
                throw new PacException(-105, PacErrorType.ReadOnly);
            }

            string id;
            PacFolderInfo folderMetadata;
            PacFSEntry e;

            PACEntryEventArgs evargs = null;
            using (var tr = new PACTransaction(this))
            {
                // The parent must be a folder record, not just any entry, so folders cannot be
                // created under files or links.
                if (!Folders.ContainsKey(parent))
                {
                    throw new PacException(-48, PacErrorType.InvalidParent);
                }

                // The name is validated before anything is added, so a rejection here leaves
                // Entries and Folders unchanged.
                FilesystemValidateNewEntry(parent, name);

                e = new PacFSEntry();
                // One new GUID string keys both the filesystem entry and the folder metadata, so
                // Entries and Folders stay aligned by id.
                e.Id = System.Guid.NewGuid().ToString();
                e.Parent = parent;
                e.Type = PacFSEntryType.Folder;
                e.Timestamp = DateTime.Now;
                e.Name = name;

                //
                // Create new folder metadata object.
                folderMetadata = new PacFolderInfo();
                folderMetadata.Id = e.Id;
                // Created reuses the entry timestamp, so the two values are identical for a new
                // folder.
                folderMetadata.Created = e.Timestamp;
                folderMetadata.CreatedBy = CurrentUser;

                // With no fields given, the new folder inherits the parent folder's field values
                // as an array of their Clone() results.
                if (fields == null)
                {
                    folderMetadata.Fields = Folders[parent].Fields.Select(v => v.Clone()).ToArray();
                }
                else
                {
                    // Every supplied field id must name an existing entry of type Field, or -89 is
                    // thrown before anything is added. An empty array passes and gives the folder
                    // no fields rather than inherited ones.
                    foreach (var fv in fields)
                    {
                        if (!Entries.ContainsKey(fv.FieldId) || ((PacFSEntryType)Entries[fv.FieldId].Type != PacFSEntryType.Field))
                        {
                            throw new PacException(-89, PacErrorType.FieldNotExists);
                        }
                    }
                    folderMetadata.Fields = fields.Select(v => v.Clone()).ToArray();
                }

                // A null configuration copies the parent's configuration into a new array; a
                // supplied one is copied the same way.
                if (configuration == null)
                {
                    folderMetadata.Configuration = Folders[parent].Configuration.ToArray();
                }
                else
                {
                    folderMetadata.Configuration = configuration.ToArray();
                }

                // Both records are added only after every check has passed, so a failed check
                // never leaves a half-created folder.
                Entries.Add(e.Id, e);
                Folders.Add(folderMetadata.Id, folderMetadata);

                id = folderMetadata.Id;

                // The event arguments are captured inside the transaction but used only after the
                // using block, once CommitTransaction has run.
                evargs = new PACEntryEventArgs(folderMetadata.Id, e.Parent);
                //
                // Add change file to the journal.
                AppendJournalEntry(folderMetadata.Id, PacJournalAction.Create);

                tr.CommitTransaction();
            }

            EventHandlerExt.Raise(EntryNewLocationChanged, this, evargs);
            SetModified(true);

            return id;
        }

        #endregion

        // = File ======================================================
        #region File

        /// <summary>
        /// Deletes a file entry. Without stored versions or if purge is set, the entry and its data are removed completely, otherwise it is marked as deleted.
        /// </summary>
        //=====================================================================
        private void DeleteFileEntry(PacFSEntry entry, bool purge, List<Action> postTr)
        //=====================================================================
        {
            // An entry already marked DeletedFile is rejected with -146, so a soft-deleted file
            // cannot pass through here again, even with purge set.
            if (entry.Type.HasAnyFlag(PacFSEntryType.DeletedFile))
            {
                throw new PacException(-146, PacErrorType.InvalidId);
            }

            // Both lookups use indexers and throw if the parent entry or the file record is
            // missing, so callers must pass a live file entry.
            var parent = Entries[entry.Parent];
            PacFileInfo info = Files[entry.Id];

            // An archive lock applies only while the expiration lies in the future. Expiring
            // tomorrow gives -147; an expiration in the past, or none at all, lets the delete
            // continue.
            if (info.ExpirationDate.HasValue && info.ExpirationDate.Value > DateTime.Now)
            {
                throw new PacException(-147, PacErrorType.FileIsArchived);
            }

            // The parent's timestamp changes too, because its contents change.
            entry.Timestamp = DateTime.Now;
            parent.Timestamp = DateTime.Now;

            //
            // Remove the entry from the favorites of all users.
            foreach (string key in Favorites.ToArray())
            {
                if (key.StartsWith(entry.Id + StringResolver.Lookup(1067619898)))
                {
                    Favorites.Remove(key);
                    // Only the current user's favorite, whose key ends with CurrentUserId,
                    // schedules a location-changed event. It goes into postTr so the caller raises
                    // it after the transaction.
                    if (key == entry.Id + StringResolver.Lookup(1067619898) + CurrentUserId)
                    {
                        postTr.Add(() => EventHandlerExt.Raise(EntryNewLocationChanged, this, new PACEntryEventArgs(entry.Id, entry.Parent)));
                    }
                }
            }

            //
            // Remove all links to the entry.
            foreach (var file in Files.Values.Where(f => f.SubfileLinks != null && f.SubfileLinks.Any(l => l.SubfileId == entry.Id)).ToArray())
            {
                file.SubfileLinks = file.SubfileLinks.Where(l => l.SubfileId != entry.Id).ToArray();
            }

            AppendJournalEntry(info.Id, PacJournalAction.Delete);

            // A hard delete happens when no versions are stored or purge is requested. For
            // example, an empty Versions array removes everything even with purge false.
            if (info.Versions == null || info.Versions.Length == 0 || purge)
            {
                if (info.Versions != null)
                {
                    // A versioned binary is deleted only for versions whose BinaryVersion equals
                    // their own Version, which gives one delete per such version.
                    foreach (var v in info.Versions.Where(v => v.BinaryVersion == v.Version))
                    {
                        PerformFileAction(new PacFileAction() { Operation = PacFileOp.Delete, DstName = BuildVersionedName(entry.Id, v.BinaryVersion) });
                    }
                }
                // The unversioned working binary is deleted only when the file is not archived and
                // BinaryVersion is empty. CreateFile and UpdateFile set it empty when new content
                // is written under that name.
                if (!info.Archived.HasValue && string.IsNullOrEmpty(info.BinaryVersion))
                {
                    PerformFileAction(new PacFileAction() { Operation = PacFileOp.Delete, DstName = BuildVersionedName(entry.Id, null) });
                }
                // The entry and its file record are dropped from both dictionaries; links to it
                // were already removed above.
                Entries.Remove(entry.Id);
                Files.Remove(entry.Id);
            }
            else
            {
                // Soft delete: the File flag is cleared and DeletedFile is set, while other flags
                // such as Subfile are kept.
                entry.Type &= ~PacFSEntryType.File;
                entry.Type |= PacFSEntryType.DeletedFile;
                // Stored versions stay in place. The record now points at MaxVersion as its
                // binary, loses its size, hash and links, and only the working binary is deleted.
                info.Size = 0L;
                info.Hash = string.Empty;
                info.BinaryVersion = info.MaxVersion;
                info.OnLastVersion = true;
                info.SubfileLinks = null;
                PerformFileAction(new PacFileAction() { Operation = PacFileOp.Delete, DstName = BuildVersionedName(entry.Id, null) });
            }

            // Both events are deferred to postTr. The parent gets EntryRenamed as a change notice,
            // and the deleted entry gets EntryOldLocationChanged.
            postTr.Add(() => EventHandlerExt.Raise(EntryRenamed, this, new PACEntryEventArgs(parent.Id, parent.Parent)));
            postTr.Add(() => EventHandlerExt.Raise(EntryOldLocationChanged, this, new PACEntryEventArgs(entry.Id, entry.Parent)));
        }

        /// <summary>
        /// Collects the references of all files that link to the specified file.
        /// </summary>
        //=====================================================================
        private IEnumerable<PacLinkRef> CollectLinkRefs(string subfileId)
        //=====================================================================
        {
            // One shared empty array serves every file that has no links.
            var noLinks = new PacLinkRef[0];
            Func<string, string, PacSubfileLink[], PacLinkRef[]> selectLinks = (fileId, version, links) =>
                (links == null)
                    ? noLinks
                    : links.Where(l => l.SubfileId == subfileId).Select(l => new PacLinkRef { FileId = fileId, Version = version, Link = l }).ToArray();

            // The result is lazy: Files is read only when the caller enumerates it. Callers must
            // therefore enumerate while holding the lock. Each reference records the linking
            // file's id and its BinaryVersion.
            return Files.Values.SelectMany(f => selectLinks(f.Id, f.BinaryVersion, f.SubfileLinks));
        }

        /// <summary>
        /// Returns copies of the references of all files that link to the specified file.
        /// </summary>
        //=====================================================================
        public PacLinkRef[] GetFileDeps(string id)
        //=====================================================================
        {
            lock (this)
            {
                // ToArray runs inside the lock, so the lazy enumeration and the cloning both
                // finish before the lock is released.
                return CollectLinkRefs(id).Select(v => v.Clone()).ToArray();
            }
        }

        /// <summary>
        /// Adds the predefined metadata field if it does not exist yet.
        /// </summary>
        //=====================================================================
        private void EnsureFieldEntry()
        //=====================================================================
        {
            // The predefined field, keyed by a looked-up id, is created at most once. Its entry
            // goes into Entries and MetaFields, but not into Folders.
            if (!MetaFields.ContainsKey(StringResolver.Lookup(1067619911)))
            {
                var e = new PacFSEntry();
                e.Id = StringResolver.Lookup(1067619911);
                e.Parent = StringResolver.Lookup(1067619275);
                e.Type = PacFSEntryType.Field;
                e.Timestamp = DateTime.Now;
                e.Name = StringResolver.Lookup(1067621388);

                var field = new PacMetaField();
                field.Id = e.Id;

                Entries.Add(e.Id, e);
                MetaFields.Add(field.Id, field);
                // The field creation is journaled separately from the file operation that
                // triggered it.
                AppendJournalEntry(e.Id, PacJournalAction.AddField);
            }
        }

        /// <summary>
        /// Modifies metadata of a file. Depending on parameters this this can include metadata, links to OL objects, and general metadata. Null can be supplied for metadata and links values if they should not be modified.
        /// </summary>
        public void ModifyFile(string id, string name, PacFieldData[] data, PacSubfileLink[] links = null)
        //=====================================================================
        {
            if (ReadOnly)
            {
                throw new PacException(-101, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs evargs = null;
            using (var tr = new PACTransaction(this))
            {
                if (!Files.ContainsKey(id))
                {
                    throw new PacException(-39, PacErrorType.InvalidFile);
                }

                // A null data leaves the metadata as it is.
                if (data != null)
                {
                    // Unknown field ids are tolerated only when all of them are the predefined id,
                    // which is then created. For example, data holding fields A (known) and the
                    // predefined one (unknown) passes, while any other unknown id gives -40. An
                    // empty set of unknown ids also satisfies All, so the predefined field is
                    // ensured whenever any value is present.
                    if (data.Any(HasFieldValue))
                    {
                        var newfields = data.Where(p => !MetaFields.ContainsKey(p.FieldId));
                        if (newfields.All(p => p.FieldId == StringResolver.Lookup(1067619911)))
                        {
                            EnsureFieldEntry();
                        }
                        else
                        {
                            throw new PacException(-40, PacErrorType.InvalidId);
                        }
                    }
                }

                var e = Entries[id];
                // A changed name goes through MoveEntry with a null target as an in-place rename.
                // Otherwise only the timestamp is refreshed.
                if (e.Name != name)
                {
                    //
                    // Move file internally (rename).
                    MoveEntry(id, null, name);
                }
                else
                {
                    //
                    // Change timestamp.
                    e.Timestamp = DateTime.Now;
                }
                if (e.Type.HasAnyFlag(PacFSEntryType.Subfile))
                {
                    throw new PacException(-147, PacErrorType.InvalidId);
                }
                //
                // Do not move informations to read only objects.
                var f = Files[id];
                // For archived files, data and links are silently ignored, but the journal entry
                // and the event below still happen.
                if (!f.Archived.HasValue)
                {
                    if (data != null)
                    {
                        foreach (var p in data)
                        {
                            // Every data item, including ones without a value, must now name an
                            // existing field, or -88 is thrown with that field id.
                            if (!MetaFields.ContainsKey(p.FieldId))
                            {
                                throw new PacException(-88, PacErrorType.FieldNotExists, p.FieldId);
                            }
                        }

                        // Data is replaced only when its content differs, so resending identical
                        // values does not update Modified or clear OnLastVersion.
                        if (!FieldDataEqual(f.FieldData, data))
                        {
                            f.FieldData = data.Select(v => v.Clone()).ToArray();
                            f.Modified = DateTime.Now;
                            f.ModifiedBy = CurrentUser;
                            f.OnLastVersion = false;
                        }
                    }
                    if (links != null)
                    {
                        // The loop below edits and stores the Clone() results, not the caller's
                        // array.
                        var clon = links.Select(p => p.Clone()).ToArray();

                        foreach (var link in clon)
                        {
                            // Two links that compare equal give -142. The message joins the
                            // subfile id, the looked-up string and the version formatted with
                            // three parts.
                            if (clon.Count(p => p.Equals(link)) > 1)
                            {
                                throw new PacException(-142, PacErrorType.InvalidSubfileLink, link.SubfileId + StringResolver.Lookup(1067619898) + CKVersion.ToString(link.SubfileVersion, 3));
                            }
                            // The checks run in order: the target exists (-160), is a live file
                            // (-161; soft-deleted files lose the File flag), is this file's own
                            // subfile when it is a subfile (-162), and has a file record (-143).
                            if (!Entries.ContainsKey(link.SubfileId))
                            {
                                throw new PacException(-160, PacErrorType.InvalidSubfileLink, link.SubfileId + StringResolver.Lookup(1067619898) + CKVersion.ToString(link.SubfileVersion, 3));
                            }
                            PacFSEntry s = Entries[link.SubfileId];
                            if (!s.Type.HasAnyFlag(PacFSEntryType.File))
                            {
                                throw new PacException(-161, PacErrorType.InvalidSubfileLink, link.SubfileId + StringResolver.Lookup(1067619898) + CKVersion.ToString(link.SubfileVersion, 3));
                            }

                            if (s.Type.HasAnyFlag(PacFSEntryType.Subfile) && (s.Parent != id))
                            {
                                throw new PacException(-162, PacErrorType.InvalidSubfileLink, link.SubfileId + StringResolver.Lookup(1067619898) + CKVersion.ToString(link.SubfileVersion, 3));
                            }

                            if (!Files.ContainsKey(link.SubfileId))
                            {
                                throw new PacException(-143, PacErrorType.InvalidSubfileLink, link.SubfileId + StringResolver.Lookup(1067619898) + CKVersion.ToString(link.SubfileVersion, 3));
                            }

                            //
                            // Links to subfiles are flagged as file attachments.
                            if (s.Type.HasAnyFlag(PacFSEntryType.Subfile))
                            {
                                link.Flags |= PacSubfileFlags.FileAttachment | (link.Flags & PacSubfileFlags.ExtendedContent);
                                link.LastName = s.Name;
                            }
                            else
                            {
                                link.LastName = null;
                            }

                            //
                            // Remove all flags from the syncronization status. The only synchronised flag is SyncedToWorkingCopy. Add the flag to the link if it is 
                            // already set in the source link. 
                            var oldlink = f.SubfileLinks?.FirstOrDefault(p => p.Equals(link));
                            // A link equal to an existing one keeps only its previous
                            // SyncedToWorkingCopy bit from the sync flags. A new link is marked
                            // SyncedToWorkingCopy, and its other caller-supplied flags are left as
                            // they are.
                            if (oldlink != null)
                            {
                                link.Flags &= ~PacSubfileFlags.SyncedMask;
                                link.Flags |= oldlink.Flags & PacSubfileFlags.SyncedToWorkingCopy;
                            }
                            else
                            {
                                link.Flags |= PacSubfileFlags.SyncedToWorkingCopy;
                            }

                            // A nonzero version pins one stored version. Subfiles cannot be pinned
                            // (-163), and the version must exist in the target's Versions as a
                            // three-part string (-144). A zero version skips both checks.
                            if (!new CKVersion(link.SubfileVersion).IsZero)
                            {
                                if (s.Type.HasAnyFlag(PacFSEntryType.Subfile))
                                {
                                    throw new PacException(-163, PacErrorType.InvalidSubfileLink, link.SubfileId + StringResolver.Lookup(1067619898) + CKVersion.ToString(link.SubfileVersion, 3));
                                }

                                CKVersion version = new CKVersion(link.SubfileVersion);
                                if (Files[link.SubfileId].Versions == null || !Files[link.SubfileId].Versions.Any(p => p.Version == version.ToString(3)))
                                {
                                    throw new PacException(-144, PacErrorType.InvalidSubfileLink, link.SubfileId + StringResolver.Lookup(1067619898) + CKVersion.ToString(link.SubfileVersion, 3));
                                }
                            }
                            link.Deleted = null;
                            link.DeletedBy = null;

                        }
                        // The whole link array is replaced, so any previous link missing from
                        // links is dropped.
                        f.SubfileLinks = clon;
                    }
                }
                evargs = new PACEntryEventArgs(id, e.Parent);
                //
                // Add modify file to the journal.
                AppendJournalEntry(f.Id, PacJournalAction.ChangeMetadata);

                tr.CommitTransaction();
            }

            // EntryRenamed serves as the general change notice for the file after the commit.
            EventHandlerExt.Raise(EntryRenamed, this, evargs);
            SetModified(true);
        }
        
        /// <summary>
        /// Archives a file and its subfiles until the specified expiration date.
        /// </summary>
        public void ArchiveFile(string id, DateTime expirationDate)
        //=====================================================================
        {
            if (ReadOnly)
            {
                throw new PacException(-102, PacErrorType.ReadOnly);
            }

            List<Action> postTr = new List<Action>();
            using (var tr = new PACTransaction(this))
            {
                if (!Files.ContainsKey(id))
                {
                    throw new PacException(-41, PacErrorType.InvalidFile);
                }

                var f = Files[id];
                var entry = Entries[id];
                // Subfiles cannot be archived on their own (-150); they are archived only together
                // with their parent.
                if (entry.Type.HasAnyFlag(PacFSEntryType.Subfile))
                {
                    throw new PacException(-150, PacErrorType.InvalidId);
                }

                // Archiving is one-way here: an already archived file gives -42. A file with
                // changes since its last version (OnLastVersion false) gives -43.
                if (f.Archived.HasValue)
                {
                    throw new PacException(-42, PacErrorType.FileIsArchived);
                }

                if (!f.OnLastVersion)
                {
                    throw new PacException(-43, PacErrorType.InvalidFile);
                }

                // An expiration earlier than now gives -44. Any later moment is accepted.
                if (expirationDate < DateTime.Now)
                {
                    throw new PacException(-44, PacErrorType.InternalError);
                }

                // Archiving stamps the time and user, sets the expiration and empties FieldData.
                f.Archived = DateTime.Now;
                f.ArchivedBy = CurrentUser;
                f.ExpirationDate = expirationDate;
                f.FieldData = new PacFieldData[0];
                entry.Timestamp = DateTime.Now;
                // The children of a file are its subfiles. Each must have a file record, or the
                // indexer below throws.
                var subfiles = Entries.Values.Where(p => p.Parent == id).ToArray();
                //
                // Mark all subfiles as archived, expire with the file.
                foreach (var s in subfiles)
                {
                    PacFileInfo m = Files[s.Id];
                    m.Id = s.Id;

                    // Each subfile must also be on its last version, or -151 is thrown.
                    if (!m.OnLastVersion)
                    {
                        throw new PacException(-151, PacErrorType.InvalidFile);
                    }

                    // Subfiles share the parent's exact Archived time and expiration, so they
                    // expire with it.
                    m.Archived = f.Archived;
                    m.ArchivedBy = CurrentUser;
                    m.ExpirationDate = expirationDate;
                    s.Timestamp = DateTime.Now;
                    // The foreach variable is fresh on each iteration, so each closure raises its
                    // event for its own subfile.
                    postTr.Add(() => EventHandlerExt.Raise(EntryRenamed, this, new PACEntryEventArgs(s.Id, s.Parent)));
                }

                //
                // Add archive event to the journal.
                AppendJournalEntry(f.Id, PacJournalAction.Archive);

                postTr.Add(() => EventHandlerExt.Raise(EntryRenamed, this, new PACEntryEventArgs(entry.Id, entry.Parent)));

                tr.CommitTransaction();
            }

            // The deferred events run after the transaction block: subfiles first, then the file
            // itself.
            foreach (var v in postTr)
            {
                v();
            }
            SetModified(true);
        }

        /// <summary>
        /// Creates a new file version and uploads data.
        /// </summary>
         public void UpdateFile(IProgressStatus progress, string id, System.IO.Stream inStream)
        //=====================================================================
        {
            // The hard quota is checked with zero extra bytes before any work is done.
            CheckDiskQuotaHard(0);
            if (ReadOnly)
            {
                throw new PacException(-103, PacErrorType.ReadOnly);
            }
            // These checks run under the lock before the possibly long hashing, so invalid
            // requests fail early. Files and Archived are checked again inside the transaction,
            // because the lock is not held while the stream is hashed.
            lock (this)
            {
                if (!Files.ContainsKey(id))
                {
                    throw new PacException(-45, PacErrorType.InvalidFile);
                }

                var f = Files[id];
                var fs = Entries[id];
                if (fs.Type.HasAnyFlag(PacFSEntryType.DeletedFile))
                {
                    throw new PacException(-154, PacErrorType.InvalidFile);
                }

                if (f.Archived.HasValue)
                {
                    throw new PacException(-46, PacErrorType.FileIsArchived);
                }
            }
            PacFileAction act;
            byte[] hash;
            long newBinSize;
            // The stream goes to a temporary file meant for the unversioned name. The returned
            // action moves it into place later.
            HashStreamToTemp(progress, BuildVersionedName(id, null), inStream, out hash, out newBinSize, out act);

            List<Action> postTr = new List<Action>();
            using (var tr = new PACTransaction(this))
            {
                if (!Files.ContainsKey(id))
                {
                    throw new PacException(-45, PacErrorType.InvalidFile);
                }

                var f = Files[id];
                var e = Entries[id];
                if (f.Archived.HasValue)
                {
                    throw new PacException(-46, PacErrorType.FileIsArchived);
                }

                f.Modified = DateTime.Now;
                f.ModifiedBy = CurrentUser;
                // An empty BinaryVersion with OnLastVersion false marks the working content as
                // newer than any stored version.
                f.BinaryVersion = string.Empty;
                f.OnLastVersion = false;
                f.Hash = UtilityFunctions.ToHexString(hash);
                f.Size = newBinSize;

                //
                // Remove all flags from the syncronization status. This means a client must check for modifications of the working copy. The OL copies has to be updated.
                if (f.SubfileLinks != null)
                {
                    foreach (var l in f.SubfileLinks)
                    {
                        l.Flags &= ~PacSubfileFlags.SyncedMask;
                    }
                }

                e.Timestamp = DateTime.Now;
                // The content action runs inside the transaction, after the metadata that
                // describes it has been updated.
                PerformFileAction(act);

                //
                // Add file change to the journal.
                AppendJournalEntry(id, PacJournalAction.Modify);

                // Changing a subfile also marks its parent as modified and not on its last
                // version. The parent's links to this subfile are then flagged
                // SyncedToWorkingCopy.
                if (e.Type.HasAnyFlag(PacFSEntryType.Subfile))
                {
                    var parent = Files[e.Parent];
                    var pe = Entries[e.Parent];
                    pe.Timestamp = DateTime.Now;
                    //
                    // If a subfile is modified, the parent file is marked as modified.
                    parent.Modified = DateTime.Now;
                    parent.ModifiedBy = CurrentUser;
                    parent.OnLastVersion = false;
                    if (parent.SubfileLinks != null)
                    {
                        // ToList takes a snapshot of the matching links before their flags are
                        // changed.
                        foreach (var l in parent.SubfileLinks.Where(p => p.SubfileId == id).ToList())
                        {
                            l.Flags |= PacSubfileFlags.SyncedToWorkingCopy;
                        }
                    }
                    postTr.Add(() => EventHandlerExt.Raise(EntryRenamed, this, new PACEntryEventArgs(pe.Id, pe.Parent)));

                }
                postTr.Add(() => EventHandlerExt.Raise(EntryRenamed, this, new PACEntryEventArgs(e.Id, e.Parent)));

                tr.CommitTransaction();
            }

            foreach (var v in postTr)
            {
                v();
            }
            SetModified(true);
            // The soft quota is checked only after the change has been saved and the events
            // raised.
            CheckDiskQuotaSoft();
        }

        #endregion

        // = Data ======================================================
        #region Data

        /// <summary>
        /// Creates a new file, uploads the data, and returns the id of the new file.
        /// </summary>
        public string CreateFile(IProgressStatus progress, string parent, string name, System.IO.Stream inStream, PacFieldData[] metadata = null)
        //=====================================================================
        {
            if (ReadOnly)
            {
                throw new PacException(-104, PacErrorType.ReadOnly);
            }

            CheckDiskQuotaHard(0);

            bool subFile = false;
            PacFSEntry pfs;

            // The parent is checked under the lock before hashing. A file parent makes the new
            // file a subfile. Subfiles cannot have children (-153), and a parent with any
            // expiration date set, past or future, gives -165.
            lock (this)
            {
                if (!Entries.ContainsKey(parent))
                {
                    throw new PacException(-47, PacErrorType.InvalidParent);
                }

                pfs = Entries[parent];
                if (pfs.Type.HasAnyFlag(PacFSEntryType.File))
                {
                    if (pfs.Type.HasAnyFlag(PacFSEntryType.Subfile))
                    {
                        throw new PacException(-153, PacErrorType.InvalidParent);
                    }
                    if (Files[parent].ExpirationDate != null)
                    {
                        throw new PacException(-165, PacErrorType.FileIsArchived);
                    }

                    subFile = true;
                }

                FilesystemValidateNewEntry(parent, name);
            }

            // The id is generated before the transaction because the physical name of the uploaded
            // data depends on it.
            string id = System.Guid.NewGuid().ToString();
            var physpath = BuildVersionedName(id, null);

            //
            // Process contents.
            PacFileAction act;
            byte[] hash;
            long newBinSize;
            HashStreamToTemp(progress, physpath, inStream, out hash, out newBinSize, out act);
            try
            {
                // The hard quota is checked again with the real size. On failure, RemoveFile is
                // called for the new id with true, then the original exception is rethrown with
                // its stack trace.
                CheckDiskQuotaHard(newBinSize);
            }
            catch (Exception)
            {
                RemoveFile(id, true);
                throw;
            }

            List<Action> postTr = new List<Action>();

            using (var tr = new PACTransaction(this))
            {
                // Inside the transaction a non-subfile parent must be a folder record, so a link
                // parent that passed the earlier check fails here with -47. The name is validated
                // again because state may have changed between the lock and the transaction.
                if (!subFile && !Folders.ContainsKey(parent))
                {
                    throw new PacException(-47, PacErrorType.InvalidParent);
                }

                FilesystemValidateNewEntry(parent, name);

                //
                // Create new file metadata object.
                var e = new PacFSEntry();
                e.Id = id;
                e.Parent = parent;
                e.Type = PacFSEntryType.File;
                if (subFile)
                {
                    e.Type |= PacFSEntryType.Subfile;
                }
                e.Timestamp = DateTime.Now;
                e.Name = name;

                // A null metadata becomes an empty array, so FieldData is never null for new
                // files.
                if (metadata == null)
                {
                    metadata = new PacFieldData[0];
                }

                // The unknown-field rule matches ModifyFile, but it uses HasMetadataValue and
                // throws -158.
                if (metadata.Any(HasMetadataValue))
                {
                    var newfields = metadata.Where(p => !MetaFields.ContainsKey(p.FieldId));
                    if (newfields.All(p => p.FieldId == StringResolver.Lookup(1067619911)))
                    {
                        EnsureFieldEntry();
                    }
                    else
                    {
                        throw new PacException(-158, PacErrorType.InvalidId);
                    }
                }

                var m = new PacFileInfo();
                m.Id = e.Id;
                m.Created = e.Timestamp;
                m.CreatedBy = CurrentUser;
                m.FieldData = metadata;
                // A new file has no stored versions: MaxVersion and BinaryVersion are empty,
                // Versions is empty, and OnLastVersion is false.
                m.MaxVersion = string.Empty;
                m.BinaryVersion = string.Empty;
                m.OnLastVersion = false;
                m.Versions = new PacVersionInfo[0];
                m.Hash = UtilityFunctions.ToHexString(hash);
                m.Size = newBinSize;

                // The records are added before the content action runs, in the same order as in
                // UpdateFile.
                Entries.Add(e.Id, e);
                Files.Add(m.Id, m);

                PerformFileAction(act);

                //
                // Add create file to the journal.
                AppendJournalEntry(m.Id, PacJournalAction.Create);

                // Creating a subfile marks the parent file as modified, as UpdateFile does.
                if (subFile)
                {
                    var parentFS = Entries[e.Parent];
                    var parentInfo = Files[e.Parent];
                    parentFS.Timestamp = DateTime.Now;
                    //
                    // If a subfile is created, the parent file is marked as modified.
                    parentInfo.Modified = DateTime.Now;
                    parentInfo.ModifiedBy = CurrentUser;
                    parentInfo.OnLastVersion = false;

                    postTr.Add(() => EventHandlerExt.Raise(EntryRenamed, this, new PACEntryEventArgs(parentFS.Id, parentFS.Parent)));
                }

                id = m.Id;
                // The parent's EntryRenamed is queued before the new file's
                // EntryNewLocationChanged, so the events fire in that order.
                postTr.Add(() => EventHandlerExt.Raise(EntryNewLocationChanged, this, new PACEntryEventArgs(e.Id, e.Parent)));

                tr.CommitTransaction();
            }

            foreach (var v in postTr)
            {
                v();
            }
            SetModified(true);
            CheckDiskQuotaSoft();

            return id;
        }
        #endregion

        // = Links    ======================================================
        #region Link
        /// <summary>
        /// Creates a new link object.
        /// </summary>
        //=====================================================================
        public string CreateLink(string parent, string source, string name)
        //=====================================================================
        {
            if (ReadOnly)
            {
                throw new PacException(-104, PacErrorType.ReadOnly);
            }

            List<Action> postTr = new List<Action>();

            // The id is generated before the transaction; the later assignment from e.Id keeps the
            // same value.
            string id = System.Guid.NewGuid().ToString();
            using (var tr = new PACTransaction(this))
            {
                if (!Folders.ContainsKey(parent))
                {
                    throw new PacException(-47, PacErrorType.InvalidParent);
                }
                // The source must exist and carry the File or Folder flag. Soft-deleted files have
                // lost the File flag and are rejected with -157.
                if (!Entries.ContainsKey(source) || !Entries[source].Type.HasAnyFlag(PacFSEntryType.File | PacFSEntryType.Folder))
                {
                    throw new PacException(-157, PacErrorType.InvalidId);
                }

                FilesystemValidateNewEntry(parent, name);
                var e = new PacFSEntry();
                e.Id = id;
                e.Parent = parent;
                // A link to a file, including a subfile, becomes a FileLink. Any other source that
                // passed the check becomes a FolderLink.
                e.Type = Entries[source].Type.HasAnyFlag(PacFSEntryType.File) ? PacFSEntryType.FileLink : PacFSEntryType.FolderLink;
                e.Timestamp = DateTime.Now;
                e.Name = name;
                // A link lives only in Entries: LinkTo holds the source id, and no Files or
                // Folders record is created.
                e.LinkTo = source;


                Entries.Add(e.Id, e);

                AppendJournalEntry(e.Id, PacJournalAction.Create);

                id = e.Id;

                postTr.Add(() => EventHandlerExt.Raise(EntryNewLocationChanged, this, new PACEntryEventArgs(e.Id, e.Parent)));


                tr.CommitTransaction();
            }

            foreach (var v in postTr)
            {
                v();
            }
            SetModified(true);

            return id;
        }

        /// <summary>
        /// Removes a link.
        /// </summary>
        public void RemoveLink(string id)
        //=====================================================================
        {
            if (ReadOnly)
            {
                throw new PacException(-109, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs evargs = null;
            using (var tr = new PACTransaction(this))
            {
                // Only entries flagged FileLink or FolderLink can be removed here; missing ids and
                // other entries give -53.
                if (!Entries.ContainsKey(id) || !Entries[id].Type.HasAnyFlag(PacFSEntryType.FileLink | PacFSEntryType.FolderLink))
                {
                    throw new PacException(-53, PacErrorType.InvalidId);
                }

                var tmpEntry = Entries[id];
                // The removal is journaled first, and the event arguments are taken from the
                // removed entry. The link target itself is untouched.
                AppendJournalEntry(tmpEntry.Id, PacJournalAction.Delete);
                Entries.Remove(id);
                evargs = new PACEntryEventArgs(tmpEntry.Id, tmpEntry.Parent);

                tr.CommitTransaction();
            }

            // EntryOldLocationChanged tells listeners the link has left its parent folder.
            EventHandlerExt.Raise(EntryOldLocationChanged, this, evargs);
            SetModified(true);
        }


        #endregion
    }
}
