namespace MelnoTec.DMS.PAC
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices.AccountManagement;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using MelnoTec.Common;

    /// <summary>
    /// Provides read and write access to PAC files.
    /// </summary>
    public partial class PACFile : IDisposable, IPacArchive
    {
        /// <summary>
        /// Modifies the folder given by ID with the given properties. Renames if necessary.
        /// Throws an exception if the ID is invalid or no field with that ID exists.
        /// </summary>
        /// <param name="id">ID of folder to modify.</param>
        /// <param name="name" >Name of folder.</param>
        /// <param name='fields'>Null can be passed if field assignments did not change.</param>
        /// <param name="configuration">Null can be passed if configuration did not change.</param>
        public void ModifyFolder(string id, string name, PacFolderField[] fields, PacStringKeyValue[] configuration = null)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-106, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs modifyArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.Folders.ContainsKey(id))
                {
                    throw new PacException(-49, PacErrorType.InvalidId);
                }

                PacFSEntry entry = this.Entries[id];

                // Renaming goes through MoveEntry, which presumably updates the timestamp itself;
                // only the unchanged-name path sets it here.
                if (entry.Name != name)
                {
                    this.MoveEntry(id, null, name);
                }
                else
                {
                    entry.Timestamp = DateTime.Now;
                }

                PacFolderInfo folderInfo = this.Folders[id];

                folderInfo.Modified = DateTime.Now;
                folderInfo.ModifiedBy = PACFile.CurrentUser;

                if (fields != null)
                {
                    // Fields are cloned so later changes to the caller's array or items do not
                    // alter stored folder info.
                    folderInfo.Fields = (from p in fields select p.Clone()).ToArray();
                }
                if (configuration != null)
                {
                    folderInfo.Configuration = configuration.ToArray();
                }

                // The journal entry is added inside the transaction so it commits or rolls back
                // together with the metadata change.
                this.AppendJournalEntry(folderInfo.Id, PacJournalAction.ChangeMetadata);

                modifyArgs = new PACEntryEventArgs(id, entry.Parent);

                transaction.CommitTransaction();
            }

            // Events are raised after the transaction is disposed, so handlers see committed
            // state; on an exception they never fire.
            this.EntryRenamed.Raise(this, modifyArgs);

            this.SetModified(true);
        }

        /// <summary>
        /// Removes a folder from the virtual filesystem.
        /// Throws an exception if the ID is invalid or the folder still has entries inside.
        /// </summary>
        /// <param name="id">ID of folder to remove.</param>
        public void RemoveFolder(string id)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-107, PacErrorType.ReadOnly);
            }

            List<Action> additionalActions = new List<Action>();

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.Folders.ContainsKey(id))
                {
                    throw new PacException(-50, PacErrorType.InvalidId);
                }

                PacFSEntry entry = this.Entries[id];

                // Only direct children are checked, which is enough because a non-empty folder can
                // never be removed, so no deeper descendants can exist without a direct child.
                if (this.Entries.Values.Any(p => p.Parent == id))
                {
                    throw new PacException(-51, PacErrorType.NotEmpty);
                }

                // Journal before removing: AppendJournalEntry needs the entry in Entries to read
                // its name, path and creation date, and throws otherwise.
                this.AppendJournalEntry(entry.Id, PacJournalAction.Delete);
                this.Entries.Remove(id);
                this.Folders.Remove(id);

                // Remove Favorite links
                foreach (PacFSEntry itemsEntry in this.Entries.Values.Where(p => p.LinkTo == id))
                {
                    itemsEntry.LinkTo = null;
                }

                // Change-detection deletes are collected and run only after the transaction
                // commits, so a failure inside the transaction leaves no subfile deleted.
                additionalActions.Add(() => this._changeDetection.Delete(PACFilesystemEntryToSubfileName(entry)));
                // Favorites are stored as "id;SID" strings per user, so only the current user's
                // favorite for this folder is removed; other users' entries for the removed ID
                // stay in the set.
                if (this.Favorites.Contains(id + ";" + PACFile.CurrentUserId))
                {
                    this.Favorites.Remove(id + ";" + PACFile.CurrentUserId);
                    additionalActions.Add(() => this._changeDetection.Delete(Constants.MyFavoritesFileName));
                }

                transaction.CommitTransaction();
            }

            foreach (Action action in additionalActions)
            {
                action();
            }

            this.SetModified(true);
        }

        /// <summary>
        /// Creates a field group inside the parent field group.
        /// Throws an error if the name already exists or is empty.
        /// </summary>
        /// <param name="parent">ID of parent field group.</param>
        /// <param name="name">Name of field group.</param>
        /// <returns>ID of new folder.</returns>
        public string CreateFieldGroup(string parent, string name)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-108, PacErrorType.ReadOnly);
            }

            string result;
            PACEntryEventArgs addArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.Entries.ContainsKey(parent) || (PacFSEntryType)this.Entries[parent].Type != PacFSEntryType.FieldGroup)
                {
                    throw new PacException(-52, PacErrorType.InvalidParent);
                }

                // Rejects duplicate or empty names under the parent before any entry is created.
                this.FilesystemValidateNewEntry(parent, name);

                PacFSEntry entry = new PacFSEntry();
                // The new GUID serves as both the Entries key and the MetaFields key, linking the
                // two records.
                entry.Id = Guid.NewGuid().ToString();
                entry.Parent = parent;
                entry.Type = PacFSEntryType.FieldGroup;
                entry.Timestamp = DateTime.Now;
                entry.Name = name;

                this.Entries.Add(entry.Id, entry);
                result = entry.Id;

                addArgs = new PACEntryEventArgs(entry.Id, entry.Parent);

                this.AppendJournalEntry(entry.Id, PacJournalAction.AddField);
                transaction.CommitTransaction();
            }

            this.EntryNewLocationChanged.Raise(this, addArgs);

            this.SetModified(true);

            return result;
        }

        /// <summary>
        /// Delete the field with the given ID from the field database.
        /// Throws an error if the group is empty or does not exist.
        /// Trows an error if the ID is invalid or no group with that ID exists.
        /// </summary>
        /// <param name="id">ID of field group to delete.</param>
        public void RemoveFieldGroup(string id)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-109, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs removeArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.Entries.ContainsKey(id) || (PacFSEntryType)this.Entries[id].Type != PacFSEntryType.FieldGroup)
                {
                    throw new PacException(-53, PacErrorType.InvalidId);
                }

                // A group holding fields or subgroups cannot be removed, so removal only ever
                // takes empty leaves.
                if (this.Entries.Values.Any(p => p.Parent == id))
                {
                    throw new PacException(-54, PacErrorType.NotEmpty);
                }

                PacFSEntry entry = this.Entries[id];

                // Journalled before removal for the same reason as RemoveFolder; the entry must
                // still be present for the lookup.
                this.AppendJournalEntry(entry.Id, PacJournalAction.RemoveField);
                this.Entries.Remove(id);

                removeArgs = new PACEntryEventArgs(entry.Id, entry.Parent);
                transaction.CommitTransaction();
            }

            this.EntryOldLocationChanged.Raise(this, removeArgs);
            this.SetModified(true);
        }

        /// <summary>
        /// Creates a new field in the specified parent group and with the specified type.
        /// Throws an error if the name already exists or is empty.
        /// Throws an error if the parent ID is invalid or the parent is not a field group.
        /// </summary>
        /// <param name="parent">ID of parent field group.</param>
        /// <param name='name'>Name of the new field.</param>
        /// <param name='type'>Type string of the new field.</param>
        /// <param name="config">Configuration string of the new field.</param>
        /// <returns>ID of new folder.</returns>
        public string CreateField(string parent, string name, string type, string config)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-110, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs addArgs = null;
            string result;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.Entries.ContainsKey(parent) || (PacFSEntryType)this.Entries[parent].Type != PacFSEntryType.FieldGroup)
                {
                    throw new PacException(-55, PacErrorType.InvalidParent);
                }

                this.FilesystemValidateNewEntry(parent, name);

                PacFSEntry entry = new PacFSEntry();
                entry.Id = Guid.NewGuid().ToString();
                entry.Parent = parent;
                entry.Type = PacFSEntryType.Field;
                entry.Timestamp = DateTime.Now;
                entry.Name = name;

                PacMetaField field = new PacMetaField();
                field.Id = entry.Id;
                field.Config = config;
                field.Type = type;

                this.Entries.Add(entry.Id, entry);
                this.MetaFields.Add(field.Id, field);

                result = entry.Id;

                addArgs = new PACEntryEventArgs(entry.Id, entry.Parent);

                this.AppendJournalEntry(entry.Id, PacJournalAction.AddField);
                transaction.CommitTransaction();
            }

            this.EntryNewLocationChanged.Raise(this, addArgs);
            this.SetModified(true);

            return result;
        }

        /// <summary>
        /// Removes a field from a folder. All assignments to this folder are removed. The entry is completely removed
        /// in the next write access.
        /// Throws an error if the id is invalid or the parent is not a field group.
        /// </summary>
        /// <param name="id">ID of field group to delete.</param>
        public void RemoveField(string id)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-111, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs deleteArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.MetaFields.ContainsKey(id))
                {
                    throw new PacException(-56, PacErrorType.InvalidId);
                }

                // The field's Entries record is kept but reparented to the deleted path and
                // retyped, and its MetaFields record stays, so the ID stays valid for journalling
                // and later cleanup.
                PacFSEntry field = this.Entries[id];

                // Remove references to this field in the view
                foreach (PacFolderInfo folderInfo in this.Folders.Values)
                {
                    // Rebuilding the array only when the field occurs avoids replacing Fields
                    // arrays of folders that never referenced it.
                    if (folderInfo.Fields.Any(p => p.FieldId == id))
                    {
                        folderInfo.Fields = folderInfo.Fields.Where(p => p.FieldId != id).ToArray();
                    }
                }

                // Mark field for deletion
                field.Parent = Constants.DeletedEntryPath;
                // After this the entry no longer has the field-group or field type, so the create
                // and remove methods that require a FieldGroup type will reject it.
                field.Type = PacFSEntryType.DeletedField;

                deleteArgs = new PACEntryEventArgs(field.Id, field.Parent);

                this.AppendJournalEntry(field.Id, PacJournalAction.RemoveField);
                transaction.CommitTransaction();
            }

            this.EntryOldLocationChanged.Raise(this, deleteArgs);
            this.SetModified(true);
        }

        /// <summary>
        /// Changes the field name and / or the configuration.
        /// Throws an exception if the ID is invalid or no field with that ID exists.
        /// </summary>
        /// <param name="id">ID of field to be changed.</param>
        /// <param name="name">New name of field.</param>
        /// <param name='type'>New or same type string of the field.</param>
        /// <param name="config">New configuration string of the field.</param>
        public void ModifyField(string id, string name, string type, string config)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-112, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs modifyArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.MetaFields.ContainsKey(id))
                {
                    throw new PacException(-57, PacErrorType.InvalidId);
                }

                PacFSEntry entry = this.Entries[id];

                if (entry.Name != name)
                {
                    this.MoveEntry(id, null, name);
                }
                else
                {
                    entry.Timestamp = DateTime.Now;
                }

                PacMetaField field = this.MetaFields[id];

                field.Config = config;
                field.Type = type;

                modifyArgs = new PACEntryEventArgs(id, entry.Parent);

                this.AppendJournalEntry(entry.Id, PacJournalAction.ModifyField);
                transaction.CommitTransaction();
            }

            this.EntryRenamed.Raise(this, modifyArgs);
            this.SetModified(true);
        }

        /// <summary>
        /// Returns a list of all folders to which a given field ID is assigned.
        /// Throws an exception if the ID is invalid or no field with that ID exists.
        /// </summary>
        /// <param name="id">ID of field.</param>
        /// <returns>List with folders.</returns>
        public IEnumerable<PacFolderInfo> FoldersWithField(string id)
        {
            if (!this.MetaFields.ContainsKey(id))
            {
                throw new PacException(-57, PacErrorType.InvalidId);
            }

            return this.Folders.Values.Where(p => p.Fields.Any(f => f.FieldId == id)).Select(p => p).ToArray();
        }

        /// <summary>
        /// Adds a filesystem entry to the list of favorites.
        /// Throws an exception if the ID is invalid or no field with that ID exists.
        /// </summary>
        /// <param name="item">ID of filesystem entry to add.</param>
        public void AddFavorite(string item)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-113, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs favoritesArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                // Only entries whose type has a filesystem bit can be favorites; fields and field
                // groups are rejected.
                if (!this.Entries.ContainsKey(item) || (this.Entries[item].Type & PacFSEntryType.FilesystemMask) == 0)
                {
                    throw new PacException(-58, PacErrorType.InvalidId);
                }

                if (this.Favorites.Contains(item + ";" + PACFile.CurrentUserId))
                {
                    throw new PacException(-59, PacErrorType.FavoriteExists);
                }

                this.Favorites.Add(item + ";" + PACFile.CurrentUserId);

                favoritesArgs = new PACEntryEventArgs(item, this.Entries[item].Parent);

                transaction.CommitTransaction();
            }

            this.favoriteAdded.Raise(this, favoritesArgs);
            this.SetModified(true);
        }

        /// <summary>
        /// Removes a filesystem entry to the list of favorites.
        /// Throws an exception if the ID is invalid.
        /// </summary>
        /// <param name="item">ID of filesystem entry to remove.</param>
        public void RemoveFavorite(string item)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-114, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs favoritesArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.Entries.ContainsKey(item) || (this.Entries[item].Type & PacFSEntryType.FilesystemMask) == 0)
                {
                    throw new PacException(-60, PacErrorType.InvalidId);
                }

                if (!this.Favorites.Contains(item + ";" + PACFile.CurrentUserId))
                {
                    throw new PacException(-61, PacErrorType.NotExists);
                }

                this.Favorites.Remove(item + ";" + PACFile.CurrentUserId);

                favoritesArgs = new PACEntryEventArgs(item, this.Entries[item].Parent);

                transaction.CommitTransaction();
            }

            this.favoriteRemoved.Raise(this, favoritesArgs);
            this.SetModified(true);
        }

        /// <summary>
        /// Retrieves a list of all favorite filesystem entry IDs.
        /// </summary>
        /// <param name="types">Type mask of the entries to be retrieved.</param>
        /// <returns>List of the filesystem entries.</returns>
        public IEnumerable<PacFSEntry> GetFavorites(PacFSEntryType types)
        {
            // The favorites check runs per entry, giving the current user's favorites that match
            // any bit of the mask.
            return this.Entries.Values.Where(p => (p.Type & types) != 0 && this.Favorites.Contains(p.Id + ";" + PACFile.CurrentUserId)).Select(p => p).ToArray();
        }

        /// <summary>
        /// Searches for PAC objects according to the specified field, its operator, and the given keys.
        /// </summary>
        /// <param name="fieldID">ID of the field criteria.</param>
        /// <param name="keys">Search keys, a list of exactly one key if result count is to be returned.</param>
        /// <param name="op">String identifier of the operator.</param>
        public IEnumerable<PacObjectAddr> PerformSearch(string fieldID, List<string> keys, string op)
        {
            // Both search paths drop version 0; this loop also collapses consecutive repeats, so
            // duplicates that are not adjacent in the result order survive. The MetaFields indexer
            // throws if fieldID is unknown, before any search runs.
            IEnumerable<ComparablePair<PacObjectAddr, string>> results = this.ChooseSearch(keys, fieldID, op, fieldID == null ? Constants.PACOBJECTSGROUP : this.MetaFields[fieldID].Type);

            // Remove version 0 and avoid duplicates
            if (results != null)
            {
                LinkedList<PacObjectAddr> addrList = new LinkedList<PacObjectAddr>();
                LinkedListNode<PacObjectAddr> curr = null;

                foreach (ComparablePair<PacObjectAddr, string> item in results)
                {
                    // Only the last added address is compared, so deduplication relies on equal
                    // addresses arriving next to each other. curr is null only before the first
                    // add, which lets the first nonzero version through unconditionally.
                    if (item.First.Version != "0" && (curr == null || addrList.Last() != item.First))
                    {
                        curr = addrList.AddLast(item.First);
                    }
                }

                foreach (PacObjectAddr item in addrList)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Selects the search to perform for the given field.
        /// </summary>
        private IEnumerable<ComparablePair<PacObjectAddr, string>> ChooseSearch(List<string> keys, string fieldID, string f, string datatype)
        {
            if (fieldID != null && AppConfig.PrimaryNames.Contains(fieldID))
            {
                return this.SearchFieldValues(keys, fieldID, f, datatype);
            }
            else if (datatype == Constants.PACOBJECTSGROUP)
            {
                return this.SearchMetaValues(keys, fieldID, f);
            }
            else
            {
                throw new PacException(-214, PacErrorType.InternalError);
            }
        }

        /// <summary>
        /// Search datetypefield.
        /// </summary>
        private IEnumerable<ComparablePair<PacObjectAddr, string>> SearchFieldValues(List<string> keys, string fileldID, string op, string datatype)
        {
            TimeSpan tolerance = TimeSpan.FromHours(12);

            // Date keys must be exactly one value; any other count yields no results instead of
            // throwing.
            if (keys == null || keys.Count != 1)
            {
                yield break;
            }

            IEnumerable<FieldValue> values = this._changeDetection.PerformSearch(fileldID, keys[0], op);
            foreach (FieldValue v in values)
            {
                if (v.Datatype == "DATE")
                {
                    // Stored keywords are parsed culture-invariantly, while the comparison key
                    // below uses Convert.ToDateTime with the current culture.
                    DateTime d = DateTime.Parse(v.Keyword, System.Globalization.CultureInfo.InvariantCulture);

                    // Remove version 0 and avoid duplicates
                    if (v.VersionID == "0")
                    {
                        continue;
                    }

                    // Fit
                    if (this.CompareDates(Convert.ToDateTime(keys[0]), d, op))
                    {
                        // Remove version 0 and avoid duplicates
                        if (v.VersionID != "0")
                        {
                            yield return new ComparablePair<PacObjectAddr, string>(new PacObjectAddr { FileGUID = v.RecordID, Version = v.VersionID }, v.Datatype);
                        }
                    }
                }
                else if (v.Datatype == "DATETIME")
                {
                    DateTime dt = DateTime.Parse(v.Keyword, System.Globalization.CultureInfo.InvariantCulture);

                    // Remove version 0 and avoid duplicates
                    if (v.VersionID == "0")
                    {
                        continue;
                    }

                    // Fit
                    if (this.CompareDates(Convert.ToDateTime(keys[0]), dt, op))
                    {
                        // Remove version 0 and avoid duplicates
                        if (v.VersionID != "0")
                        {
                            yield return new ComparablePair<PacObjectAddr, string>(new PacObjectAddr { FileGUID = v.RecordID, Version = v.VersionID }, v.Datatype);
                        }
                    }

                    // Range query
                    if (MelnoTec.Common.StringToBool.ParseBool(keys[0]))
                    {
                        if (dt <= Convert.ToDateTime(keys[0], System.Globalization.CultureInfo.InvariantCulture).Add(tolerance) && dt >= Convert.ToDateTime(keys[0], System.Globalization.CultureInfo.InvariantCulture).Subtract(tolerance))
                        {
                            // Remove version 0 and avoid duplicates
                            if (v.VersionID != "0")
                            {
                                yield return new ComparablePair<PacObjectAddr, string>(new PacObjectAddr { FileGUID = v.RecordID, Version = v.VersionID }, v.Datatype);
                            }
                        }

                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Compares two dates.
        /// </summary>
        /// <param name="to">Date1 to compare with.</param>
        /// <param name="from">Date2 to compare from.</param>
        /// <param name="op">Operator.</param>
        /// <returns>Boolean compare result.</returns>
        private bool CompareDates(DateTime to, DateTime from, string op)
        {
            switch (op)
            {
                case "Equal":
                    // The stored value is "from" and the search key is "to", so "Smaller" means
                    // the stored date lies before the key. Unknown operator strings match nothing.
                    return from.CompareTo(to) == 0;
                case "Smaller":
                    return from.CompareTo(to) < 0;
                case "SmallerEqual":
                    return from.CompareTo(to) <= 0;
                case "Greater":
                    return from.CompareTo(to) > 0;
                case "GreaterEqual":
                    return from.CompareTo(to) >= 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Search PAC objects.
        /// </summary>
        private IEnumerable<ComparablePair<PacObjectAddr, string>> SearchMetaValues(List<string> keys, string fieldID, string op)
        {
            IEnumerable<PacObjectAddr> pacObjects = this._changeDetection.PerformSearch(keys, op);

            foreach (PacObjectAddr o in pacObjects)
            {
                yield return new ComparablePair<PacObjectAddr, string>(new PacObjectAddr { FileGUID = o.FileGUID, Version = o.Version }, Constants.SEARCHSTRING_ID);
            }
        }

        /// <summary>
        /// Performs a filename filter search on the file entries.
        /// Criteria can have wildcards at the beginning and end ("*").
        /// </summary>
        /// <param name="keys">Keys with filter strings.</param>
        /// <returns>List with addresses.</returns>
        public IEnumerable<string> PerformFilenameSearch(List<string> keys)
        {
            List<string> unfilteredFilesystemIds = this.Files.Keys.ToList();
            // Sorting gives results in ID order no matter how the dictionary is ordered.
            unfilteredFilesystemIds.Sort();

            // Each key narrows the previous result, so several keys combine with AND; an empty key
            // list returns every file ID.
            foreach (string key in keys)
            {
                unfilteredFilesystemIds = new List<string>(this.MatchFilenames(unfilteredFilesystemIds, key));
            }

            return unfilteredFilesystemIds;
        }

        /// <summary>
        /// Filters the specified IDs on their related names using a wildcard filter.
        /// </summary>
        /// <param name="idList">List of IDs to be filtered.</param>
        /// <param name="criteria">Criteria.</param>
        /// <returns>IDs of valid entries after filter has been applied.</returns>
        private IEnumerable<string> MatchFilenames(IEnumerable<string> idList, string criteria)
        {
            // Criteria are always wrapped in wildcards, so "abc" matches anywhere in the name,
            // like "*abc*". The length check comes first, so an empty string becomes a single
            // wildcard instead of failing on the index.
            if (criteria.Length == 0 || criteria[0] != '*')
            {
                criteria = Constants.WILDCARD + criteria;
            }

            if (criteria[criteria.Length - 1] != '*')
            {
                criteria += Constants.WILDCARD;
            }

            // The text is escaped first so regex metacharacters in names match literally, then
            // only the escaped wildcard tokens are turned back into patterns. Lowercasing both
            // sides makes the match case-insensitive.
            string patternString = Regex.Escape(criteria.ToLower());
            patternString = patternString.Replace(Regex.Escape(Constants.WILDCARD), Constants.WILDCARDCONVERTED);
            patternString = patternString.Replace(Regex.Escape(Constants.WILDCARDPLACEHOLDER), Constants.WILDCARDPLACEHOLDERCONVERTED);

            Regex pattern = new Regex(patternString);
            return idList.Where(id => pattern.IsMatch(this.Entries[id].Name.ToLower()));
        }

        /// <summary>
        /// Sets a new lock on the entry with the given ID.
        /// </summary>
        /// <param name="item">ID of entry to lock.</param>
        /// <param name="id">ID string to use with the entry.</param>
        public void AcquireLock(string item, string id)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-113, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs lockArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.Entries.ContainsKey(item) || (this.Entries[item].Type & PacFSEntryType.FilesystemMask) == 0)
                {
                    throw new PacException(-62, PacErrorType.InvalidId);
                }

                // Subfile entries cannot be locked even though they carry a filesystem type bit.
                if ((this.Entries[item].Type & PacFSEntryType.Subfile) != 0)
                {
                    throw new PacException(-152, PacErrorType.InvalidId);
                }

                PacFSEntry lockEntry = this.Entries[item];
                if (lockEntry.Lock != null)
                {
                    throw new PacException(-63, PacErrorType.AlreadyLocked);
                }

                PacLockInfo info = new PacLockInfo();
                info.User = PACFile.CurrentUser;
                // The lock owner is the per-file user ID, so the same Windows account holds
                // different lock IDs in different PAC files.
                info.UserId = this.FileUserId;
                info.Timestamp = DateTime.Now;
                info.Id = id;
                lockEntry.Lock = info;

                lockArgs = new PACEntryEventArgs(item, this.Entries[item].Parent, info.Clone());
                transaction.CommitTransaction();
            }

            this.lockAcquired.Raise(this, lockArgs);
            this.SetModified(true);
        }

        /// <summary>
        /// Releases a lock. If drop is set to false only locks of the own user can be deleted.
        /// </summary>
        /// <param name="item">ID of filesystem entry to release.</param>
        /// <param name="drop">True, if the process should delete other peoples locks, too.</param>
        public void ReleaseLock(string item, bool drop)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-114, PacErrorType.ReadOnly);
            }

            PACEntryEventArgs unlockArgs = null;

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.Entries.ContainsKey(item) || (this.Entries[item].Type & PacFSEntryType.FilesystemMask) == 0)
                {
                    throw new PacException(-64, PacErrorType.InvalidId);
                }

                PacFSEntry unlockEntry = this.Entries[item];
                if (unlockEntry.Lock == null)
                {
                    throw new PacException(-65, PacErrorType.NotLocked);
                }

                // With drop false, only the owner whose file user ID matches can release the lock.
                // The error code -65 is shared with the not-locked case and differs only in the
                // error type.
                if (!drop && (unlockEntry.Lock.UserId != this.FileUserId))
                {
                    throw new PacException(-65, PacErrorType.NotOwnLock);
                }

                // The lock is cloned before it is cleared so the event still carries the released
                // lock's data.
                unlockArgs = new PACEntryEventArgs(item, this.Entries[item].Parent, unlockEntry.Lock.Clone());
                unlockEntry.Lock = null;

                transaction.CommitTransaction();
            }

            this.lockReleased.Raise(this, unlockArgs);

            this.SetModified(true);
        }

        /// <summary>
        /// Saves a query to the query database.
        /// </summary>
        /// <param name="query">The query to save.</param>
        public void SaveQuery(PacSavedQuery query)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-137, PacErrorType.ReadOnly);
            }

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (string.IsNullOrEmpty(query.QueryID))
                {
                    throw new PacException(-139, PacErrorType.InvalidId);
                }

                // Saving with an existing QueryID overwrites that query; the clone keeps later
                // caller changes out of the store.
                this.SavedQueries[query.QueryID] = query.Clone();

                transaction.CommitTransaction();
            }

            this.SetModified(true);
        }

        /// <summary>
        /// Removes a saved query from the query database.
        /// </summary>
        /// <param name="id">ID of the query.</param>
        public void RemoveQuery(string id)
        {
            if (this.ReadOnly)
            {
                throw new PacException(-138, PacErrorType.ReadOnly);
            }

            using (PACTransaction transaction = new PACTransaction(this))
            {
                if (!this.SavedQueries.ContainsKey(id))
                {
                    throw new PacException(-140, PacErrorType.InvalidId);
                }

                this.SavedQueries.Remove(id);
                transaction.CommitTransaction();
            }

            this.SetModified(true);
        }

        /// <summary>
        /// Returns a list of all saved queries.
        /// </summary>
        /// <returns>List of the filesystem entries.</returns>
        public IEnumerable<PacSavedQuery> GetSavedQueries()
        {
            return this.SavedQueries.Values.Select(p => p).ToArray();
        }

        /// <summary>
        /// Makes the file read-only.
        /// </summary>
        public void MakeReadOnly()
        {
            if (this.ReadOnly)
            {
                throw new PacException(-117, PacErrorType.ReadOnly);
            }

            // If the guard is already locked nothing changes and SetModified is not called.
            if (!this.Guard.IsLocked())
            {
                this.Guard.SetLocked(true);
                this.readOnlyLatched = true;
                this.SetModified(true);
            }
        }

        /// <summary>
        /// Create a new file id. This can be used when copying PAC files including documents that overwrite
        /// existing PAC files and documents on the same location.
        /// </summary>
        public void GenerateNewId()
        {
            if (this.ReadOnly)
            {
                throw new PacException(-117, PacErrorType.ReadOnly);
            }

            using (PACTransaction transaction = new PACTransaction(this))
            {
                // Entries in FileUserId are cached from the old Configuration.Id and are not
                // cleared here.
                this.Configuration.Id = Guid.NewGuid().ToString();

                transaction.CommitTransaction();
            }

            this.SetModified(true);
        }

        /// <summary>
        /// Retrieves short information about the backup or PAC file located at the specified
        /// location. Throws an exception if the file cannot be found or the file is broken.
        /// </summary>
        /// <param name="progress">Object for status updates, null to disable.</param>
        /// <param name="filename">Filename of the PAC file.</param>
        /// <returns>Information about the target file.</returns>
        public static PacInfo GetPACInfo(IProgressStatus progress, string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new PacException(-97, PacErrorType.InvalidFileName);
            }

            if (!File.Exists(filename))
            {
                throw new PacException(-98, PacErrorType.InvalidFile, filename);
            }

            // progress may be null, in which case no status is reported.
            if (progress != null)
            {
                progress.Status(-1, tr._("general.intro"), tr._("Opening {0}...", filename));
            }

            // The stream is handed to the other overload and not disposed here, so that overload
            // owns it.
            FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            return PACFile.GetPACInfo(progress, stream);
        }

        /// <summary>
        /// Gets the user name of the currently logged in user.
        /// First tries the active directory,
        /// then the local directory service, then the user name.
        /// </summary>
        public static string CurrentUser
        {
            get
            {
                // The name is resolved once per process and cached; only an empty result is
                // retried on the next call.
                if (string.IsNullOrEmpty(PACFile.cachedCurrentUser))
                {
                    string userString = string.Empty;

                    // Try the Active Directory in the domain
                    StringBuilder userName = new StringBuilder(2048);
                    uint userNameSize = Convert.ToUInt32(userName.Capacity);
                    if (GetUserNameEx(NameFormat.NameDisplay, userName, ref userNameSize) != 0)
                    {
                        userString = userName.ToString();
                    }

                    // If no account or user display string did not work, at least try the user name
                    if (string.IsNullOrEmpty(userString))
                    {
                        try
                        {
                            // A lookup failure, such as no reachable directory, is swallowed so
                            // the fallback below applies.
                            userString = PACFile.CurrentPrincipalDisplayName();
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (!string.IsNullOrEmpty(userString))
                    {
                        userString = userString + " (" + Environment.UserName + ")";
                    }
                    else
                    {
                        userString = WindowsIdentity.GetCurrent().Name;
                    }

                    PACFile.cachedCurrentUser = userString;
                }

                return PACFile.cachedCurrentUser;
            }
        }

        /// <summary>
        /// Gets the currently logged in user ID, i.e., the SID of the current user.
        /// </summary>
        public static string CurrentUserId
        {
            get
            {
                if (string.IsNullOrEmpty(PACFile.cachedCurrentUserId))
                {
                    // The SID is cached for the process lifetime; favorites keys and FileUserId
                    // both depend on it.
                    PACFile.cachedCurrentUserId = PACFile.CurrentUserSid();
                }

                return PACFile.cachedCurrentUserId;
            }
        }

        /// <summary>
        /// Gets the file user ID. This ID is based on the PAC ID and the user ID. This ID
        /// will be used in locking mechanisms for this file.
        /// </summary>
        public string FileUserId
        {
            get
            {
                lock (this)
                {
                    if (this.cachedFileUserId == null)
                    {
                        // Hashing the file ID plus the SID gives a 16-byte MD5 that exactly fills
                        // a Guid, so the same user gets a stable but distinct ID in each PAC file.
                        string name = this.Configuration.Id + Constants.UserLoginSeparator + PACFile.CurrentUserId;
                        byte[] utf8Object = Encoding.UTF8.GetBytes(name);
                        byte[] hash = new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(utf8Object);
                        this.cachedFileUserId = new Guid(hash).ToString();
                    }
                }

                return this.cachedFileUserId;
            }
        }

        /// <summary>
        /// Constructs a subfile name for a named subfile.
        /// </summary>
        /// <param name="type">Type of subfile like Constants.documenttype.</param>
        /// <param name="version">PAC file format version string.</param>
        /// <returns>Valid subfile name according to specification.</returns>
        private static string BuildVersionedName(string type, string version)
        {
            // A null, empty or all-zero version yields the unversioned form type/typeNAME-SEP; any
            // other version is cut to three parts with dots turned into underscores, e.g. "0.0.2"
            // becomes "0_0_2".
            if (!string.IsNullOrEmpty(version) && !(new MelnoTec.Common.CKVersion(version)).IsZero) // Compare with zero version string as proxy for zero version string set
            {
                return type + Constants.SubfileDirectorySeparator + type + Constants.SubfileVersionSeparator + MelnoTec.Common.CKVersion.ToString(version, 3).Replace('.', '_') + Constants.SubfileNameSeparator;
                //0.0.2 to 0_0_2
            }
            else
            {
                return type + Constants.SubfileDirectorySeparator + type + Constants.SubfileNameSeparator;
            }
        }

        /// <summary>
        /// Deletes a file or directory in the PAC file.
        /// </summary>
        /// <param name="filename">Name in PAC file.</param>
        private void QueueDeleteFile(string filename)
        {
            this.Process(new PacFileAction { DstName = filename, Operation = PacFileOp.Delete });
        }

        /// <summary>
        /// Generates a temporary file with the content of the specified stream and hashes the content using MD5.
        /// Returns an action that is ready for processing.
        /// </summary>
        /// <param name="progress">Object for status update.</param>
        /// <param name="name">Filename of the PAC file including paths.</param>
        /// <param name="stream">Stream to be hashed.</param>
        /// <param name="md5Hash">Out parameter where the MD5 hash of the content is stored in.</param>
        /// <param name="byteSize">Out parameter where the count of bytes that were read is stored in.</param>
        /// <param name="action">The generated PAC file action.</param>
        private void HashStreamToTemp(IProgressStatus progress, string name, Stream stream, out byte[] md5Hash, out long byteSize, out PacFileAction action)
        {
            string tempFile = this.TempFileName();

            // FileMode.Truncate requires that the temp file already exists; TempFileName is
            // expected to create it.
            using (FileStream outFile = File.Open(tempFile, FileMode.Truncate, FileAccess.ReadWrite, FileShare.Read))
            {
                MD5CryptoServiceProvider hash = new MD5CryptoServiceProvider();
                hash.Initialize();

                // Reading through the CryptoStream hashes the bytes as they are copied, so the
                // source is read only once.
                CryptoStream hashBuffer = new CryptoStream(stream, hash, CryptoStreamMode.Read);

                long size = stream.Length;
                long processed = 0;

                processed = this.CopyWithProgress(progress, hashBuffer, outFile, size);

                // Closing the CryptoStream finalizes the hash; hash.Hash is only valid after this.
                hashBuffer.Close();
                outFile.Seek(0, SeekOrigin.Begin);
                md5Hash = hash.Hash;
                byteSize = processed;
                action = new PacFileAction { DstName = name, TempName = tempFile, Operation = PacFileOp.Add };
            }
        }

        /// <summary>
        /// Copies a stream into another stream and updates the progress object given.
        /// </summary>
        /// <param name="progress">Object for status update.</param>
        /// <param name="source">Input stream.</param>
        /// <param name="dest">Output stream.</param>
        /// <param name="size">Size in bytes of the input stream, or -1 if not available.</param>
        /// <returns>Count of bytes copied.</returns>
        private long CopyWithProgress(IProgressStatus progress, Stream source, Stream dest, long size)
        {
            byte[] baBuffer = new byte[524288];
            long processed = 0;

            while (true)
            {
                int cnt = source.Read(baBuffer, 0, 524288);
                if (cnt == 0)
                {
                    break;
                }

                processed += cnt;
                // A size of zero or less gives indeterminate progress (-1) and avoids dividing by
                // zero.
                if (size > 0)
                {
                    progress.Status(processed * 100.0 / size, tr._("Compressing..."));
                }
                else
                {
                    progress.Status(-1, tr._("Compressing..."));
                }

                if (cnt > 0)
                {
                    dest.Write(baBuffer, 0, cnt);
                }
            }

            return processed;
        }

        /// <summary>
        /// Adds a new journal entry to the journal. Use only when a write access is done.
        /// The journal entry will be written with the next write. Allows only one journal action per call.
        /// </summary>
        /// <param name="id">ID of filesystem entry the action was done to.</param>
        /// <param name="actionType">Action to register in journal.</param>
        /// <param name="context">Context data for the entry.</param>
        private void AppendJournalEntry(string id, PacJournalAction actionType, params JournalParameter[] context)
        {
            PacJournalEntry entry = new PacJournalEntry();

            // Journal IDs are the last entry's ID plus one, so they stay increasing only while
            // entries are appended in order; an empty journal starts at 1.
            entry.Id = 1;
            if (this.Journal.Count > 0)
            {
                entry.Id = this.Journal.Last().Id + 1;
            }

            List<PacStringKeyValue> table = new List<PacStringKeyValue>();
            foreach (JournalParameter item in context)
            {
                table.Add(new PacStringKeyValue { Key = item.ParameterName.ToString("g"), Value = item.ParameterValue });
            }

            entry.Timestamp = DateTime.Now;
            entry.UserDisplayName = string.IsNullOrEmpty(PACFile.CurrentUser) ? PACFile.CurrentUserId : PACFile.CurrentUser;
            entry.ItemId = id;
            entry.Action = actionType.ToString("g");
            entry.SessionID = this.sessionId;

            // The lookup runs after the entry object is filled but before it is added, so an
            // unknown ID throws and leaves the journal unchanged. Callers must therefore journal
            // before removing the entry from Entries.
            if (!this.Entries.ContainsKey(id))
            {
                throw new PacException(-83, PacErrorType.InternalError);
            }

            PacFSEntry idEntry = this.Entries[id];
            if ((PacFSEntryType)idEntry.Type == PacFSEntryType.File)
            {
                PacFileInfo info = this.Files[id];

                table.Add(new PacStringKeyValue { Key = PacJournalParameterName.Created.ToString("g"), Value = info.Created.ToString() });
                table.Add(new PacStringKeyValue { Key = PacJournalParameterName.Archived.ToString("g"), Value = info.Archived.ToString() });
                table.Add(new PacStringKeyValue { Key = PacJournalParameterName.ExpirationDate.ToString("g"), Value = info.ExpirationDate.ToString() });
                // A Version passed in the context takes precedence; otherwise MaxVersion is
                // recorded only while the file is on its last version, and an empty string is
                // recorded when it is not.
                if (!table.Any(p => p.Key == PacJournalParameterName.Version.ToString("g")))
                {
                    table.Add(new PacStringKeyValue { Key = PacJournalParameterName.Version.ToString("g"), Value = info.OnLastVersion ? info.MaxVersion : string.Empty });
                }

                // A delete is journalled with the delete state regardless of expiration or
                // version, because the entry is about to vanish.
                string state = (actionType == PacJournalAction.Delete) ?
                    Constants.FileStateDelete : PACFile.GetFileState(info);
                table.Add(new PacStringKeyValue { Key = PacJournalParameterName.State.ToString("g"), Value = state });
            }
            else if ((PacFSEntryType)idEntry.Type == PacFSEntryType.Folder)
            {
                PacFolderInfo info = this.Folders[id];
                table.Add(new PacStringKeyValue { Key = PacJournalParameterName.Created.ToString("g"), Value = info.Created.ToString() });
            }

            entry.ItemType = idEntry.Type.Enum.ToString("g");
            entry.Path = this.FolderPath(idEntry.Parent);
            entry.Name = idEntry.Name;

            entry.Parameter = table.ToArray(); ;

            this.Journal.Add(entry);
        }

        /// <summary>
        /// Returns a string describing the PAC file state given in the input.
        /// </summary>
        /// <param name="info">Info for the PAC file.</param>
        /// <returns>String describing the state.</returns>
        private static string GetFileState(PacFileInfo info)
        {
            // Expiration is checked first, so a file with any expiration date reports expired or
            // active even when it is also on its newest version.
            if (info.ExpirationDate.HasValue)
            {
                if (info.ExpirationDate.Value < DateTime.Now)
                {
                    return Constants.FileStateExpired;
                }
                else
                {
                    return Constants.FileStateActive;
                }
            }
            else if (info.OnLastVersion)
            {
                return Constants.FileStateOnNewestVersion;
            }
            else if (info.Modified != null)
            {
                return Constants.FileStateLaterVersionFound;
            }
            else
            {
                return Constants.FileStateNoVersionFound;
            }
        }
    }
}
