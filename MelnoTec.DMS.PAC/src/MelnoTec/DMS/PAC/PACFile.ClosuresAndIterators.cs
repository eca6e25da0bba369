/*
 * Helper classes that hold the state behind PACFile's predicates, event raisers, progress
 * callbacks and lazy sequences. The filter and raiser classes each keep a few values, such as an
 * owner, a parent id or a type mask, and expose instance methods that are handed out as delegates,
 * so those values are read when the delegate runs. DelegateCache keeps static delegate slots that
 * are filled on first use and bound to its one shared instance. The enumerator classes are
 * hand-written state machines that act as both sequence and cursor: each gives itself out once on
 * the thread that built it, and otherwise hands out a fresh copy. FieldSearchIterator walks each
 * named file's fields and then each of its versions' fields, and yields every date field that
 * matches. The progress classes turn zip read and save events into calls on progress status
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.PAC.LegacyVer1;
using Ionic.Zip;

namespace MelnoTec.DMS.PAC
{
    public partial class PACFile : IDisposable, IPacArchive
    {
        private sealed partial class SubfileLinkCheck
        {
            public SubfileLinkCheck()
            {
            }

            /// <summary>
            /// Compares only the SubfileId of the given link with that of the held Link, so two
            /// links with the same subfile id match even if their other properties differ.
            /// </summary>
            internal bool IsSameSubfile(PacSubfileLink link)
            {
                return link.SubfileId == this.Link.SubfileId;
            }

            /// <summary>
            /// Applies the same test as IsSameSubfile, comparing subfile ids and nothing else.
            /// </summary>
            internal bool IsSameSubfileLink(PacSubfileLink link)
            {
                return link.SubfileId == this.Link.SubfileId;
            }
        }

        private sealed partial class JournalEntryEnumerator : IEnumerable<PacJournalEntry>, IEnumerable, IEnumerator<PacJournalEntry>, IDisposable, IEnumerator
        {
            /// <summary>
            /// Cursor state: -2 means the object is still a sequence that has not been handed out,
            /// and 0 means an enumerator that has not started. Dispose sets it back to -2.
            /// </summary>
            private int state;

            private PacJournalEntry currentEntry;

            /// <summary>
            /// Thread that built the object. GetEnumerator reuses this object only when called on
            /// that same thread, so two threads never share one cursor.
            /// </summary>
            private int ownerThreadId;

            /// <summary>
            /// Public so the code that builds the sequence can set it. It is the only value copied
            /// into a fresh instance made by GetEnumerator.
            /// </summary>
            public PACFile Owner;

            private uint generation;

            private Regex pattern;

            private PacJournalEntry[] entries;

            private int index;

            [DebuggerHidden]
            public JournalEntryEnumerator(int initialState)
            {
                this.state = initialState;
                this.ownerThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                // Drops the regex and the entry array so a disposed cursor keeps nothing alive,
                // then marks the object as an unused sequence again.
                this.pattern = null;
                this.entries = null;
                this.state = -2;
            }

            PacJournalEntry IEnumerator<PacJournalEntry>.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.currentEntry;
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                // Rewinding is not supported; to enumerate again, call GetEnumerator on the
                // sequence.
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.currentEntry;
                }
            }

            [DebuggerHidden]
            IEnumerator<PacJournalEntry> IEnumerable<PacJournalEntry>.GetEnumerator()
            {
                JournalEntryEnumerator enumerator;
                // The first call on the creating thread, while the state is still -2, turns this
                // object into the enumerator with state 0. Any later call, or any call from
                // another thread, builds a new one so the running cursor is left alone.
                if (this.state == -2 && this.ownerThreadId == Environment.CurrentManagedThreadId)
                {
                    this.state = 0;
                    enumerator = this;
                }
                else
                {
                    // Starts at state 0 and receives only Owner; any other field of the new
                    // instance keeps its default.
                    enumerator = new JournalEntryEnumerator(0);
                    enumerator.Owner = this.Owner;
                }
                return enumerator;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<PacJournalEntry>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Event raising bound to one entry and one LinkedEntryFilter. Owner and parent are read
        /// through the filter when the method runs, so the handlers that receive the event are the
        /// ones attached at that moment.
        /// </summary>
        private sealed class EntryEventRaiser
        {
            public PacFSEntry entry;

            public LinkedEntryFilter context;

            public Action onRaised;

            public EntryEventRaiser()
            {
            }

            internal void RaiseEntryAdded()
            {
                // Raises EntryOldLocationChanged with the filter's parent id and the entry's own
                // Parent, and passes no extra arguments.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.context.Owner.EntryOldLocationChanged, this.context.Owner, new PACEntryEventArgs(this.context.parent, this.entry.Parent, new object[0]));
            }

            internal void RaiseEntryRemoved()
            {
                // Same argument pair as RaiseEntryAdded, but raised on the owner's favoriteRemoved
                // handler.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.context.Owner.favoriteRemoved, this.context.Owner, new PACEntryEventArgs(this.context.parent, this.entry.Parent, new object[0]));
            }
        }

        /// <summary>
        /// Holds a type mask and owner for a predicate that picks entries locked by the owner's
        /// current user.
        /// </summary>
        private sealed class LockedEntryFilter
        {
            public PacFSEntryType typeMask;

            public PACFile Owner;

            public LockedEntryFilter()
            {
            }

            internal bool MatchesTypeAndLockOwner(PacFSEntry entry)
            {
                // The entry passes when its type shares any bit with the mask and it has a lock
                // whose UserId equals the owner's FileUserId. An entry with no lock is rejected
                // before the lock's user is read.
                return (entry.Type & this.typeMask) != 0 && entry.Lock != null && entry.Lock.UserId == this.Owner.FileUserId;
            }
        }

        /// <summary>
        /// State for file-name queries: the owner whose Files table is read, a regex, and delegate
        /// slots the caller can fill.
        /// </summary>
        private sealed class FileNameFilter
        {
            public PACFile Owner;

            public Regex pattern;

            public Func<string, PacFileInfo> infoSelector;

            public Func<string, bool> primaryPredicate;

            public Func<string, bool> secondaryPredicate;

            public FileNameFilter()
            {
            }

            internal PacFileInfo LookupFileInfo(string fileId)
            {
                // Looks the id up in the owner's Files table when the delegate runs, so files
                // added after the filter was built are found.
                return this.Owner.Files[fileId];
            }

            internal bool IsPatternMatch(string text)
            {
                // Passes when the regex finds a match anywhere in the text, since IsMatch is not
                // anchored unless the pattern itself is.
                return this.pattern.IsMatch(text);
            }

            internal bool IsPatternMatchAny(string text)
            {
                return this.pattern.IsMatch(text);
            }
        }

        /// <summary>
        /// Selects file actions that write to one destination name before a time limit.
        /// </summary>
        private sealed class ActionTimestampFilter
        {
            public string dstName;

            public ulong timestampLimit;

            public ActionTimestampFilter()
            {
            }

            internal bool MatchesDstBefore(PacFileAction action)
            {
                // The name comparison is an exact, case-sensitive string equality, and the time
                // test is strict. For example, with a limit of 100, an action at 99 passes and one
                // at 100 does not.
                return action.DstName == this.dstName && action.Timestamp < this.timestampLimit;
            }
        }

        private sealed partial class ObjectAddrEnumerator : IEnumerable<PacObjectAddr>, IEnumerable, IEnumerator<PacObjectAddr>, IDisposable, IEnumerator
        {
            /// <summary>
            /// Same state scheme as JournalEntryEnumerator, plus -3 and 1, which mean the inner
            /// search enumerator is open and must be disposed.
            /// </summary>
            private int state;

            private PacObjectAddr current;

            private int ownerThreadId;

            public PACFile Owner;

            /// <summary>
            /// Private copy set by GetEnumerator from FileNamesSource, so the cursor keeps the list
            /// it was given even if the public field is later reassigned. The list object itself is
            /// shared, not copied.
            /// </summary>
            private List<string> fileNames;

            public List<string> FileNamesSource;

            private string parentFolder;

            /// <summary>
            /// Public input; GetEnumerator copies it into parentFolder.
            /// </summary>
            public string ParentFolder;

            private string filter;

            /// <summary>
            /// Public input; GetEnumerator copies it into filter.
            /// </summary>
            public string Filter;

            /// <summary>
            /// Inner sequence of address and field-id pairs that this cursor reads from. It stays
            /// open while the state is -3 or 1.
            /// </summary>
            private IEnumerator<ComparablePair<PacObjectAddr, string>> searchEnumerator;

            [DebuggerHidden]
            public ObjectAddrEnumerator(int initialState)
            {
                this.state = initialState;
                this.ownerThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                int currentState = this.state;
                // The inner enumerator is released only in the states where it is open. The
                // release runs in a finally block so it happens even though the try block is
                // empty.
                if (currentState == -3 || currentState == 1)
                {
                    try
                    {
                    }
                    finally
                    {
                        this.ReleaseEnumerator();
                    }
                }
                // Cleared after release so a reused object never touches a disposed enumerator.
                this.searchEnumerator = null;
                this.state = -2;
            }

            private void ReleaseEnumerator()
            {
                // Sets state -1 before disposing, so a dispose that throws still leaves the cursor
                // marked as finished.
                this.state = -1;
                if (this.searchEnumerator != null)
                {
                    this.searchEnumerator.Dispose();
                }
            }

            PacObjectAddr IEnumerator<PacObjectAddr>.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.current;
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.current;
                }
            }

            [DebuggerHidden]
            IEnumerator<PacObjectAddr> IEnumerable<PacObjectAddr>.GetEnumerator()
            {
                ObjectAddrEnumerator enumerator;
                // Same reuse rule as JournalEntryEnumerator: only the first call on the creating
                // thread, while the state is -2, returns this object.
                if (this.state == -2 && this.ownerThreadId == Environment.CurrentManagedThreadId)
                {
                    this.state = 0;
                    enumerator = this;
                }
                else
                {
                    enumerator = new ObjectAddrEnumerator(0);
                    enumerator.Owner = this.Owner;
                }
                // Both branches copy the public inputs into the private fields, so a reused object
                // and a fresh one start from the same filter, file list and parent folder.
                enumerator.filter = this.Filter;
                enumerator.fileNames = this.FileNamesSource;
                enumerator.parentFolder = this.ParentFolder;
                return enumerator;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<PacObjectAddr>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Pairs an entry with the RevertRequest it belongs to, so a rename event can be raised for
        /// that entry later.
        /// </summary>
        private sealed class RevertState
        {
            public PacFSEntry entry;

            public RevertRequest request;

            public RevertState()
            {
            }

            internal void RaiseEntryRenamed()
            {
                // Raises EntryRenamed on the request's owner with the entry's Id and its Parent.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.request.Owner.EntryRenamed, this.request.Owner, new PACEntryEventArgs(this.entry.Id, this.entry.Parent, new object[0]));
            }
        }

        /// <summary>
        /// One shared instance plus static delegate slots. Callers fill a slot on first use with a
        /// delegate bound to Instance and reuse it afterwards, as SumVersionSizes does, so no new
        /// delegate is made on each call.
        /// </summary>
        [Serializable]
        private sealed class DelegateCache
        {
            public static Func<PacArchiveTimespan, PacArchiveTimespan> ArchiveTimespanCloner;

            public static Func<PacArchiveTimespan, PacArchiveTimespan> ArchiveTimespanCopier;

            public static Func<PacFSEntry, PacFSEntry> FsEntryCloner;

            public static Func<PacFSEntry, PacFSEntry> FsEntryCopier;

            public static Func<PacFieldData, bool> FieldDataMatchFilter;

            public static Func<PacFieldData, bool> FieldDataMatchFilterAlt;

            public static Func<PacFileInfo, PacFileInfo> FileInfoCopier;

            public static Func<PacFieldData, PacFieldData> FieldDataCopier;

            public static Func<PacFieldData, bool> FieldDataFlagFilter;

            public static Func<PacFieldData, bool> FieldDataFlagFilterAlt;

            public static Func<PacFieldData, PacFieldData> FieldDataCopierAlt;

            public static Func<PacSubfileLink, PacSubfileLink> SubfileLinkCloner;

            public static Func<PacFieldData, bool> FieldDataKnownFilter;

            public static Func<PacFieldData, PacFieldData> FieldDataCopierB;

            public static Func<PacVersionInfo, bool> VersionInfoFilter;

            public static Func<PacVersionInfo, bool> VersionInfoFilterAlt;

            public static Func<PacLinkRef, PacLinkRef> LinkRefCloner;

            public static Func<PacFieldData, bool> FieldDataFilterC;

            public static Func<PacFieldData, PacFieldData> FieldDataCopierC;

            public static Func<PacSubfileLink, PacSubfileLink> SubfileLinkCopier;

            public static Func<PacFieldData, bool> FieldDataFilterD;

            public static Func<PacFolderField, PacFolderField> FolderFieldCloner;

            public static Func<PacFolderField, PacFolderField> FolderFieldCopier;

            public static Func<PacFolderField, PacFolderField> FolderFieldCopierAlt;

            public static Func<PacFolderInfo, PacFolderInfo> FolderInfoCloner;

            public static Func<PacFSEntry, PacFSEntry> FsEntryCopierAlt;

            public static Func<PacSavedQuery, PacSavedQuery> SavedQueryCloner;

            public static Func<PacStringKeyValue, bool> StringKeyValueFilter;

            public static Func<PacFieldData, string> FieldDataToString;

            public static Func<string, string> StringIdentity;

            public static Func<PacFieldData, string> FieldDataToStringAlt;

            public static Func<string, string> StringIdentityAlt;

            public static Func<PacFileInfo, long> FileInfoSizeSelector;

            public static Func<PacFileInfo, bool> FileInfoFilter;

            public static Func<PacVersionInfo, long> VersionInfoSizeSelector;

            public static Func<PacFileInfo, long> FileInfoSizeSelectorAlt;

            public static CloseDelegate ZipCloseHandler;

            public static Func<PacJournalEntry, PacJournalEntry> JournalEntryCloner;

            public static Func<PacJournalEntryV1, PacJournalEntry> LegacyJournalConverterA;

            public static Func<PacFavorite, string> FavoriteIdSelector;

            public static Func<PacJournalEntryV1, PacJournalEntry> LegacyJournalConverterB;

            public static Func<PacFSEntry, bool> FsEntryFilter;

            public static Func<PacFavorite, string> FavoriteIdSelectorAlt;

            /// <summary>
            /// The single target that every cached delegate is bound to; the methods below read no
            /// instance state.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            public DelegateCache()
            {
            }

            internal PacArchiveTimespan CloneArchiveTimespan(PacArchiveTimespan timespan)
            {
                // Clone delegates like this one let a Select copy a whole collection item by item,
                // so the copies can change without touching the originals.
                return timespan.Clone();
            }

            internal PacFSEntry CloneFsEntry(PacFSEntry entry)
            {
                return entry.Clone();
            }

            internal bool IsFileIdField(PacFieldData field)
            {
                // Passes only the field whose FieldId equals the string resolved from a fixed key,
                // using ordinal string equality.
                return field.FieldId == StringResolver.Lookup(1067619911);
            }

            internal PacFileInfo CloneFileInfo(PacFileInfo fileInfo)
            {
                return fileInfo.Clone();
            }

            internal bool IsFileIdFieldAlt(PacFieldData field)
            {
                return field.FieldId == StringResolver.Lookup(1067619911);
            }

            internal bool HasFileFlag(PacFieldData field)
            {
                // Passes when the field's Flags contain the FileField bit, whatever other bits are
                // set.
                return field.Flags.HasAnyFlag(PacFieldDataFlags.FileField);
            }

            internal bool IsSameBinaryVersion(PacVersionInfo version)
            {
                // Keeps a version record whose BinaryVersion equals its own Version string. Two
                // null strings also count as equal.
                return version.BinaryVersion == version.Version;
            }

            internal bool IsSameBinaryVersionAlt(PacVersionInfo version)
            {
                return version.BinaryVersion == version.Version;
            }

            internal PacLinkRef CloneLinkRef(PacLinkRef linkRef)
            {
                // A new PacLinkRef that shares the FileId and Version strings with the source but
                // gets a clone of the Link, so changes to the copy's link do not reach the source.
                return new PacLinkRef()
                {
                    FileId = linkRef.FileId,
                    Version = linkRef.Version,
                    Link = linkRef.Link.Clone()
                };
            }

            internal PacFieldData CloneFieldData(PacFieldData field)
            {
                return field.Clone();
            }

            internal bool IsFileIdFieldB(PacFieldData field)
            {
                return field.FieldId == StringResolver.Lookup(1067619911);
            }

            internal PacFolderField CloneFolderField(PacFolderField folderField)
            {
                return folderField.Clone();
            }

            internal PacFolderField CloneFolderFieldAlt(PacFolderField folderField)
            {
                return folderField.Clone();
            }

            internal PacFolderInfo CloneFolderInfo(PacFolderInfo folderInfo)
            {
                return folderInfo.Clone();
            }

            internal PacFSEntry CloneFsEntryAlt(PacFSEntry entry)
            {
                return entry.Clone();
            }

            internal PacSavedQuery CloneSavedQuery(PacSavedQuery query)
            {
                return query.Clone();
            }

            internal bool IsVersionJournalKey(PacStringKeyValue keyValue)
            {
                // Matches only a key equal to the Version member of PacJournalParameterName
                // formatted with a resolved format string.
                return keyValue.Key == PacJournalParameterName.Version.ToString(StringResolver.Lookup(1067620144));
            }

            internal string PassThroughString(string value)
            {
                // Identity projection that a cached delegate can use as a key or value selector.
                return value;
            }

            internal string FieldKeyText(PacFieldData field)
            {
                // Builds a composite text key from the field id, a resolved separator and the
                // field data, so two fields match only when both parts are equal.
                return field.FieldId + StringResolver.Lookup(1067619898) + field.Data;
            }

            /// <summary>
            /// Counts a file's own Size only when it has no BinaryVersion. For example, a file of
            /// 500 with an empty BinaryVersion gives 500, and one with any BinaryVersion gives 0.
            /// </summary>
            internal long FileInfoSizeIfUnversioned(PacFileInfo fileInfo)
            {
                if (!string.IsNullOrEmpty(fileInfo.BinaryVersion))
                {
                    return 0L;
                }
                return fileInfo.Size;
            }

            internal long SumVersionSizes(PacFileInfo fileInfo)
            {
                // Sums the sizes of the versions that VersionSizeIfMatched keeps, creating the
                // shared delegate on the first call. For example, versions of 100 (matching) and
                // 40 (not matching) give 100.
                return fileInfo.Versions.Sum(VersionInfoSizeSelector ?? (VersionInfoSizeSelector = new Func<PacVersionInfo, long>(Instance.VersionSizeIfMatched)));
            }

            internal long VersionSizeIfMatched(PacVersionInfo version)
            {
                // A version adds its Size only when its BinaryVersion equals its Version; any
                // other version adds 0.
                if (!(version.BinaryVersion == version.Version))
                {
                    return 0L;
                }
                return version.Size;
            }

            internal PacJournalEntry CloneJournalEntry(PacJournalEntry journalEntry)
            {
                return journalEntry.Clone();
            }

            internal PacJournalEntry ConvertLegacyJournalA(PacJournalEntryV1 legacyEntry)
            {
                // Both converters turn a version-1 journal entry into the current type through
                // ToCurrentVersion.
                return legacyEntry.ToCurrentVersion();
            }

            internal string FavoriteKeyText(PacFavorite favorite)
            {
                // Composite text key of favorite id, separator and owner, so the same id held by
                // two owners gives two keys.
                return favorite.Id + StringResolver.Lookup(1067619898) + favorite.Owner;
            }

            internal PacJournalEntry ConvertLegacyJournalB(PacJournalEntryV1 legacyEntry)
            {
                return legacyEntry.ToCurrentVersion();
            }

            internal bool HasLinkTarget(PacFSEntry entry)
            {
                // Passes entries whose LinkTo is set; null and empty both count as not set.
                return !string.IsNullOrEmpty(entry.LinkTo);
            }

            internal string FavoriteKeyTextAlt(PacFavorite favorite)
            {
                return favorite.Id + StringResolver.Lookup(1067619898) + favorite.Owner;
            }
        }

        /// <summary>
        /// Lazy search that yields (file and version address, field id) pairs for each date field
        /// whose value relates to a given date as CompareDates decides for the scope. Each named
        /// file's fields are searched first, then the fields of each of that file's versions in
        /// array order.
        /// </summary>
        private sealed class FieldSearchIterator : IEnumerable<ComparablePair<PacObjectAddr, string>>, IEnumerable, IEnumerator<ComparablePair<PacObjectAddr, string>>, IDisposable, IEnumerator
        {
            /// <summary>
            /// 0 means not started; -1 means running or finished; -2 means a sequence not yet
            /// handed out; -3 means the file cursor is open; -4 and -5 mean a file-field or
            /// version-field cursor is open; 1 and 2 mean suspended right after yielding from those
            /// cursors.
            /// </summary>
            private int state;

            private ComparablePair<PacObjectAddr, string> current;

            private int ownerThreadId;

            private string dateText;

            /// <summary>
            /// Public inputs such as this one are copied into the private fields by GetEnumerator;
            /// MoveNext reads only the private copies.
            /// </summary>
            public string DateText;

            private List<string> fileNames;

            public List<string> FileNames;

            public PACFile Owner;

            private string fieldFilter;

            public string FieldFilter;

            private string scope;

            public string Scope;

            /// <summary>
            /// Target date parsed once on the first MoveNext and compared against every field
            /// value.
            /// </summary>
            private DateTime parsedDate;

            /// <summary>
            /// Lazy mapping from file name to file info. Owner.GetFileInfo runs once per name, as
            /// the cursor reaches it.
            /// </summary>
            private IEnumerator<PacFileInfo> fileEnumerator;

            private PacFileInfo currentFile;

            /// <summary>
            /// One field variable is used for both file fields and version fields; the state tells
            /// which kind is open, so Dispose knows which release to call.
            /// </summary>
            private IEnumerator<PacFieldData> fieldEnumerator;

            private PacVersionInfo[] versions;

            /// <summary>
            /// Position in versions. It is kept across yields so the next MoveNext continues with
            /// the same version.
            /// </summary>
            private int versionIndex;

            private PacVersionInfo currentVersion;

            [DebuggerHidden]
            public FieldSearchIterator(int initialState)
            {
                this.state = initialState;
                this.ownerThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                int currentState = this.state;
                // The cleanup below is needed only in states where at least the file cursor is
                // open. In states -1, 0 and -2 there is nothing to release.
                if (currentState == -5 || currentState == -4 || currentState == -3 || currentState == 1 || currentState == 2)
                {
                    try
                    {
                        // The open field cursor is closed first, then the file cursor in the
                        // finally block, so the outer cursor is released even if the inner one
                        // throws.
                        if (currentState == -4 || currentState == 1)
                        {
                            this.ReleaseFieldEnumerator();
                        }
                        else if (currentState == -5 || currentState == 2)
                        {
                            this.ReleaseFieldEnumeratorAlt();
                        }
                    }
                    finally
                    {
                        this.ReleaseFileEnumerator();
                    }
                }
                // All references are cleared and the state is set to -2, so a later GetEnumerator
                // on the same thread can reuse this object from a clean start.
                this.fileEnumerator = null;
                this.currentFile = null;
                this.fieldEnumerator = null;
                this.versions = null;
                this.currentVersion = null;
                this.state = -2;
            }

            bool IEnumerator.MoveNext()
            {
                // Stays false only when an exception leaves the method; the finally block then
                // disposes the iterator so no inner cursor stays open.
                bool handled = false;
                try
                {
                    PACFile owner = this.Owner;
                    bool resumeFileFields = false;
                    bool resumeVersionFields = false;
                    switch (this.state)
                    {
                        // First call: the date text is prepared and parsed, and the file cursor is
                        // opened before the loop starts.
                        case 0:
                            this.state = -1;
                            // Drops exactly one trailing character when the text ends with the
                            // resolved suffix, so the rest can be parsed with the fixed format.
                            if (this.dateText.EndsWith(StringResolver.Lookup(1067619995)))
                            {
                                this.dateText = this.dateText.Substring(0, this.dateText.Length - 1);
                            }
                            this.parsedDate = default(DateTime);
                            try
                            {
                                this.parsedDate = DateTime.ParseExact(this.dateText, StringResolver.Lookup(1067619987), CultureInfo.InvariantCulture);
                            }
                            catch (Exception)
                            {
                                // A date that does not fit the format surfaces as PacException
                                // -215 rather than a format error. The handled flag is still
                                // false, so the iterator disposes itself first.
                                throw new PacException(-215, PacErrorType.InternalError);
                            }
                            // Select is lazy, so GetFileInfo is called for each name only when the
                            // loop below reaches it.
                            this.fileEnumerator = this.fileNames.Select(new Func<string, PacFileInfo>(owner.GetFileInfo)).GetEnumerator();
                            this.state = -3;
                            break;
                        // Resume after a file-field yield: skip fetching a new file and go on
                        // reading the open file-field cursor.
                        case 1:
                            this.state = -4;
                            resumeFileFields = true;
                            break;
                        // Resume after a version-field yield: skip the file-field phase and the
                        // setup of the current version, and go on reading that version's fields.
                        case 2:
                            this.state = -5;
                            resumeVersionFields = true;
                            break;
                        default:
                            handled = true;
                            // Any other state, such as -1 after the end or -2 after Dispose,
                            // yields nothing more.
                            return false;
                    }
                    while (true)
                    {
                        // Runs the file-field phase unless resuming inside a version.
                        if (!resumeVersionFields)
                        {
                            if (!resumeFileFields)
                            {
                                // Running out of files ends the whole search and falls through to
                                // the final cleanup.
                                if (!this.fileEnumerator.MoveNext())
                                {
                                    break;
                                }
                                this.currentFile = this.fileEnumerator.Current;
                                // Opens a cursor over the current file's field data restricted by
                                // fieldFilter, and marks state -4 so Dispose can close it.
                                this.fieldEnumerator = PacExtensions.EnumerateFileFieldData(this.currentFile, this.fieldFilter).GetEnumerator();
                                this.state = -4;
                            }
                            resumeFileFields = false;
                            while (this.fieldEnumerator.MoveNext())
                            {
                                PacFieldData field = this.fieldEnumerator.Current;
                                DateTime fieldDate;
                                try
                                {
                                    // Field values use a second fixed format, and .Date drops any
                                    // time of day, so only calendar dates are compared.
                                    fieldDate = DateTime.ParseExact(field.Data, StringResolver.Lookup(1067619965), CultureInfo.InvariantCulture).Date;
                                }
                                catch (Exception)
                                {
                                    // A field whose value is not a date in that format is skipped,
                                    // not treated as an error.
                                    continue;
                                }
                                // CompareDates decides, for the given scope, whether the field's
                                // date matches the target date. Non-matching fields are skipped.
                                if (!owner.CompareDates(this.parsedDate, fieldDate, this.scope))
                                {
                                    continue;
                                }
                                PacObjectAddr addr = new PacObjectAddr();
                                addr.FileGUID = this.currentFile.Id;
                                // A file-level field gets a resolved fixed version string when its
                                // flags include every Internal bit, and a null version otherwise.
                                addr.Version = field.Flags.HasAllFlag(PacFieldDataFlags.Internal) ? StringResolver.Lookup(1067618684) : null;
                                this.current = new ComparablePair<PacObjectAddr, string>(addr, field.FieldId);
                                // Suspends in state 1 so the next call resumes the file-field loop
                                // at the next field.
                                this.state = 1;
                                handled = true;
                                return true;
                            }
                            // The file's own fields are done; the file-field cursor is closed
                            // before the same variable is reused for version fields.
                            this.ReleaseFieldEnumerator();
                            this.fieldEnumerator = null;
                            // The version list is read after the file's fields, so the file-level
                            // pairs always come before that file's version pairs.
                            this.versions = this.currentFile.Versions;
                            this.versionIndex = 0;
                        }
                        while (this.versionIndex < this.versions.Length)
                        {
                            // On a fresh pass, opens the cursor for versions[versionIndex]. When
                            // resuming, the cursor opened before the yield is still in place.
                            if (!resumeVersionFields)
                            {
                                this.currentVersion = this.versions[this.versionIndex];
                                this.fieldEnumerator = PacExtensions.EnumerateVersionFieldData(this.currentVersion, this.fieldFilter).GetEnumerator();
                                this.state = -5;
                            }
                            resumeVersionFields = false;
                            while (this.fieldEnumerator.MoveNext())
                            {
                                PacFieldData field = this.fieldEnumerator.Current;
                                DateTime fieldDate;
                                try
                                {
                                    fieldDate = DateTime.ParseExact(field.Data, StringResolver.Lookup(1067619965), CultureInfo.InvariantCulture).Date;
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                                if (!owner.CompareDates(this.parsedDate, fieldDate, this.scope))
                                {
                                    continue;
                                }
                                PacObjectAddr addr = new PacObjectAddr();
                                addr.FileGUID = this.currentFile.Id;
                                // Version-level pairs carry the matched version's own Version
                                // string, unlike file-level pairs.
                                addr.Version = this.currentVersion.Version;
                                this.current = new ComparablePair<PacObjectAddr, string>(addr, field.FieldId);
                                // Suspends in state 2 so the next call resumes this version's
                                // field cursor.
                                this.state = 2;
                                handled = true;
                                return true;
                            }
                            // This version is finished; its cursor is closed and the index moves
                            // on. After the last version, the next file is fetched.
                            this.ReleaseFieldEnumeratorAlt();
                            this.fieldEnumerator = null;
                            this.currentVersion = null;
                            this.versionIndex++;
                        }
                        // Cleared before the loop fetches the next file, so nothing from the
                        // finished file is kept.
                        this.versions = null;
                        this.currentFile = null;
                    }
                    // Normal end: the file cursor is released and the state becomes -1, so later
                    // calls return false.
                    this.ReleaseFileEnumerator();
                    this.fileEnumerator = null;
                    handled = true;
                    return false;
                }
                finally
                {
                    if (!handled)
                    {
                        ((IDisposable)this).Dispose();
                    }
                }
            }

            private void ReleaseFileEnumerator()
            {
                // Marks the cursor finished before disposing, so state -1 holds even if the
                // dispose throws.
                this.state = -1;
                if (this.fileEnumerator != null)
                {
                    this.fileEnumerator.Dispose();
                }
            }

            private void ReleaseFieldEnumerator()
            {
                // Drops back to -3, where only the file cursor is open, before disposing the field
                // cursor.
                this.state = -3;
                if (this.fieldEnumerator != null)
                {
                    this.fieldEnumerator.Dispose();
                }
            }

            private void ReleaseFieldEnumeratorAlt()
            {
                // Same as ReleaseFieldEnumerator. It is used for the version-field cursor in
                // states -5 and 2.
                this.state = -3;
                if (this.fieldEnumerator != null)
                {
                    this.fieldEnumerator.Dispose();
                }
            }

            ComparablePair<PacObjectAddr, string> IEnumerator<ComparablePair<PacObjectAddr, string>>.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.current;
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                // Rewinding is not supported; call GetEnumerator on the sequence again to search
                // again.
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.current;
                }
            }

            [DebuggerHidden]
            IEnumerator<ComparablePair<PacObjectAddr, string>> IEnumerable<ComparablePair<PacObjectAddr, string>>.GetEnumerator()
            {
                FieldSearchIterator iterator;
                // Reuses this object only on its first call from the creating thread while it is
                // still in state -2; otherwise a new iterator is built so cursors are never
                // shared.
                if (this.state == -2 && this.ownerThreadId == Environment.CurrentManagedThreadId)
                {
                    this.state = 0;
                    iterator = this;
                }
                else
                {
                    iterator = new FieldSearchIterator(0);
                    iterator.Owner = this.Owner;
                }
                // The inputs are copied into both a reused and a fresh iterator. The file name
                // list is shared by reference, so changing it before enumeration changes what is
                // searched.
                iterator.fileNames = this.FileNames;
                iterator.fieldFilter = this.FieldFilter;
                iterator.dateText = this.DateText;
                iterator.scope = this.Scope;
                return iterator;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<ComparablePair<PacObjectAddr, string>>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Holds a type mask and an optional parent id for selecting entries.
        /// </summary>
        private sealed class EntryTypeParentFilter
        {
            public PacFSEntryType typeMask;

            public string parent;

            public EntryTypeParentFilter()
            {
            }

            internal bool MatchesTypeAndParent(PacFSEntry entry)
            {
                // A null parent means any parent. For example, a mask of File with a null parent
                // passes every entry that has the File bit, wherever it lives.
                return (entry.Type & this.typeMask) != 0 && (this.parent == null || entry.Parent == this.parent);
            }
        }

        /// <summary>
        /// Raises a rename event for one entry through the owner held by its EntryContext.
        /// </summary>
        private sealed class DirectoryEntryEventRaiser
        {
            public PacFSEntry entry;

            public EntryContext context;

            public DirectoryEntryEventRaiser()
            {
            }

            internal void RaiseEntryChanged()
            {
                // Raises EntryRenamed with the entry's Id and Parent; the owner is read when the
                // method runs.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.context.owner.EntryRenamed, this.context.owner, new PACEntryEventArgs(this.entry.Id, this.entry.Parent, new object[0]));
            }
        }

        /// <summary>
        /// Holds an owner and a parent id for finding fields missing from the owner's MetaFields,
        /// and the file entries under one parent.
        /// </summary>
        private sealed class UnregisteredFieldFilter
        {
            public PACFile Owner;

            public string parent;

            public UnregisteredFieldFilter()
            {
            }

            internal bool IsNotRegistered(PacFieldData field)
            {
                // Passes a field whose FieldId is not a key in MetaFields at the time of the call.
                // IsNotRegisteredAlt applies the same test.
                return !this.Owner.MetaFields.ContainsKey(field.FieldId);
            }

            internal bool IsNotRegisteredAlt(PacFieldData field)
            {
                return !this.Owner.MetaFields.ContainsKey(field.FieldId);
            }

            internal bool IsFileInParent(PacFSEntry entry)
            {
                // The entry must have both the File and Subfile bits. An entry with only one of
                // the two fails even when its parent matches.
                return entry.Parent == this.parent && (entry.Type & (PacFSEntryType.File | PacFSEntryType.Subfile)) == (PacFSEntryType.File | PacFSEntryType.Subfile);
            }
        }

        /// <summary>
        /// Inputs for a revert: the version string, the parent id, the owner, and a predicate slot
        /// for reusing a version matcher.
        /// </summary>
        private sealed class RevertRequest
        {
            public string version;

            public string parent;

            public PACFile Owner;

            public Func<PacVersionInfo, bool> versionPredicate;

            public RevertRequest()
            {
            }

            internal bool MatchesVersion(PacVersionInfo versionInfo)
            {
                // Exact, case-sensitive match on the Version string, so the version is found only
                // when its text is identical.
                return this.version == versionInfo.Version;
            }

            internal bool IsParentFile(PacFSEntry entry)
            {
                // Same test as UnregisteredFieldFilter.IsFileInParent: both File and Subfile bits
                // set and the parent id equal.
                return (entry.Type & (PacFSEntryType.File | PacFSEntryType.Subfile)) == (PacFSEntryType.File | PacFSEntryType.Subfile) && entry.Parent == this.parent;
            }

            internal bool MatchesVersionAlt(PacVersionInfo versionInfo)
            {
                return this.version == versionInfo.Version;
            }
        }

        /// <summary>
        /// Holds a parent id for finding the subfiles and links that depend on it, and raising an
        /// event about it.
        /// </summary>
        private sealed class LinkedEntryFilter
        {
            public string parent;

            public PACFile Owner;

            /// <summary>
            /// Delegate slots filled by the caller, so a predicate or callback built once is
            /// reused.
            /// </summary>
            public Func<PacFSEntry, bool> entryPredicate;

            public Action onParentRemoved;

            public LinkedEntryFilter()
            {
            }

            internal bool IsDeletedSubfileOf(PacFSEntry entry)
            {
                // The entry needs at least one of File or DeletedFile, the Subfile bit, and this
                // parent, so deleted subfiles of the parent match as well as live ones.
                return (entry.Type & (PacFSEntryType.File | PacFSEntryType.DeletedFile)) != 0 && (entry.Type & PacFSEntryType.Subfile) != 0 && entry.Parent == this.parent;
            }

            internal bool HasLinkTo(PacFSEntry entry)
            {
                // Selects the entries whose LinkTo points at this parent id.
                return entry.LinkTo == this.parent;
            }

            internal void RaiseParentRemoved()
            {
                // Raises EntryRenamed for the parent id with a null second id.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.Owner.EntryRenamed, this.Owner, new PACEntryEventArgs(this.parent, null, new object[0]));
            }
        }

        /// <summary>
        /// Selects folders that define a field with a given id.
        /// </summary>
        private sealed class FieldFolderFilter
        {
            public string fieldId;

            public Func<PacFolderField, bool> fieldPredicate;

            public FieldFolderFilter()
            {
            }

            internal bool HasFieldWithId(PacFolderInfo folderInfo)
            {
                // The inner predicate is created on the first call and stored, so testing many
                // folders reuses one delegate. A folder with no fields fails.
                return folderInfo.Fields.Any(this.fieldPredicate ?? (this.fieldPredicate = new Func<PacFolderField, bool>(this.MatchesFieldId)));
            }

            internal bool MatchesFieldId(PacFolderField folderField)
            {
                return folderField.FieldId == this.fieldId;
            }
        }

        /// <summary>
        /// Turns zip read-progress events into percent updates on a progress status.
        /// </summary>
        private sealed class ReadProgressHandler
        {
            public IProgressStatus progressStatus;

            public ReadProgressHandler()
            {
            }

            internal void OnReadProgress(object sender, ReadProgressEventArgs e)
            {
                double percent = -1;
                // Reports only when the total size is known. For example, 250 of 1,000 bytes gives
                // 25.0; a total of zero sends no update, so the -1 start value is never reported.
                if (e.TotalBytesToTransfer > 0L)
                {
                    percent = e.BytesTransferred * 100.0 / e.TotalBytesToTransfer;
                    this.progressStatus.Status(percent, tr._(StringResolver.Lookup(1067619890), new object[0]));
                }
            }
        }

        /// <summary>
        /// Holds a file action so zip entries can be matched against its source name.
        /// </summary>
        private sealed class ExtractContext
        {
            public PacFileAction action;

            public ExtractContext()
            {
            }

            internal bool MatchesSourceName(ZipEntry zipEntry)
            {
                // Ordinal, case-sensitive comparison of the zip entry's FileName with the action's
                // SrcName; a difference in case or in path separators prevents a match.
                return zipEntry.FileName == this.action.SrcName;
            }
        }

        /// <summary>
        /// Holds a name and a parent name for case-insensitive name lookups among entries.
        /// </summary>
        private sealed class FieldNameMatcher
        {
            public string name;

            public string parentName;

            public FieldNameMatcher()
            {
            }

            internal bool MatchesFieldName(PacFSEntry entry)
            {
                // Only field groups and fields are compared; any other entry type fails before its
                // name is read.
                if ((entry.Type & (PacFSEntryType.FieldGroup | PacFSEntryType.Field)) == 0)
                {
                    return false;
                }
                return entry.Name.Equals(this.name, StringComparison.InvariantCultureIgnoreCase);
            }

            internal bool MatchesNamedChild(PacFSEntry entry)
            {
                // Only entries with a bit in FilesystemMask qualify. The parent must match
                // exactly, while the name is compared ignoring case in the invariant culture.
                if ((entry.Type & PacFSEntryType.FilesystemMask) == 0)
                {
                    return false;
                }
                if (entry.Parent != this.parentName)
                {
                    return false;
                }
                return entry.Name.Equals(this.name, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Progress target that forwards to an inner status which can be swapped at any time. It
        /// remembers the last update so a newly attached inner status starts from the current
        /// state.
        /// </summary>
        private sealed class ProgressStatusWindow : IProgressStatus, IWindow
        {
            private IProgressStatus innerStatus;

            private string lastTitle;

            private string lastMessage;

            /// <summary>
            /// Starts at -1, which is replayed as the progress value if an inner status is attached
            /// before any update arrives.
            /// </summary>
            private double lastProgress = -1.0;

            public ProgressStatusWindow()
            {
            }

            public IProgressStatus GetInnerStatus()
            {
                return this.innerStatus;
            }

            public void SetInnerStatus(IProgressStatus status)
            {
                // Nothing happens when the same status is set again, so an unchanged status is not
                // sent the replay.
                if (this.innerStatus != status)
                {
                    this.innerStatus = status;
                    if (this.innerStatus != null)
                    {
                        // Replays the last progress, title and message with force set, so the new
                        // status shows the same progress at once.
                        this.innerStatus.Status(this.lastProgress, this.lastTitle, this.lastMessage, true);
                    }
                }
            }

            public bool Cancel
            {
                get
                {
                    bool result;
                    // Without an inner status nothing can request cancel, so the answer is false.
                    if (this.innerStatus != null)
                    {
                        result = this.innerStatus.Cancel;
                    }
                    else
                    {
                        result = false;
                    }
                    return result;
                }
            }

            public IntPtr Handle
            {
                get
                {
                    // Every IProgressStatus is an IWindow, so the inner status is used as is; a null
                    // inner status gives a zero handle.
                    IWindow window = this.innerStatus;
                    IntPtr result;
                    if (window == null)
                    {
                        result = IntPtr.Zero;
                    }
                    else
                    {
                        result = window.Handle;
                    }
                    return result;
                }
            }

            public bool InvokeRequired
            {
                get
                {
                    IWindow window = this.innerStatus;
                    // False when there is no inner status; otherwise it forwards the inner
                    // status's own answer.
                    return window != null && window.InvokeRequired;
                }
            }

            public void Status(double progress, string title, string message, bool force)
            {
                // The values are stored before forwarding, so they are kept for a later
                // SetInnerStatus even when no inner status is attached.
                this.lastProgress = progress;
                this.lastTitle = title;
                this.lastMessage = message;
                if (this.innerStatus != null)
                {
                    this.innerStatus.Status(progress, title, message, force);
                }
            }

            public void Invoke(Action action)
            {
                // This wrapper does not marshal calls; every Invoke form throws
                // NotSupportedException.
                throw new NotSupportedException();
            }

            public T Invoke<T>(Func<T> func)
            {
                throw new NotSupportedException();
            }

            public Task InvokeAsync(Action action)
            {
                throw new NotSupportedException();
            }

            public Task<T> InvokeAsync<T>(Func<T> func)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Holds a parent id and a type mask used when counting entries.
        /// </summary>
        private sealed class EntryCountFilter
        {
            public string parent;

            public PacFSEntryType typeMask;

            public EntryCountFilter()
            {
            }

            internal bool IsChildOfType(PacFSEntry entry)
            {
                // The parent must be equal (both null also matches) and the type must share at
                // least one bit with the mask.
                return entry.Parent == this.parent && (entry.Type & this.typeMask) != 0;
            }

            internal bool HasType(PacFSEntry entry)
            {
                // Ignores the parent and tests only the type bits.
                return (entry.Type & this.typeMask) != 0;
            }
        }

        /// <summary>
        /// Turns zip save events into nested progress ranges, one sub-range for each entry being
        /// written.
        /// </summary>
        private sealed class SaveProgressHandler
        {
            /// <summary>
            /// Total that entry sizes are measured against; it is set by the caller before the save
            /// starts.
            /// </summary>
            public long totalCount;

            /// <summary>
            /// Running total of the sizes of the entries already written. It grows only on the
            /// after-write event.
            /// </summary>
            public long bytesDone;

            public SaveContext context;

            public SaveProgressHandler()
            {
            }

            internal void OnSaveProgress(object sender, SaveProgressEventArgs e)
            {
                double percentPerUnit;
                string entryType;
                string entryDescription;
                long entrySize;
                // Type, description and size for the current zip entry are resolved on every
                // event, and the size decides how much of the bar the entry takes.
                this.context.owner.ResolveEntryInfo(e.CurrentEntry, out entryType, out entryDescription, out entrySize);
                if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
                {
                    // Percent per unit of totalCount. Each entry's slice of the whole bar runs
                    // from bytesDone * percentPerUnit to (bytesDone + entry size) * percentPerUnit, so totalCount must
                    // be in the same units as the sizes added to bytesDone. For example, with
                    // totalCount 1,000, bytesDone 200 and an entry of 300 the slice is 20 to 50
                    // percent.
                    percentPerUnit = 100.0 / this.totalCount;
                    // Progress ranges are created only while the owner's closing flag is set;
                    // otherwise the before-write event does nothing.
                    if (this.context.owner.closing)
                    {
                        SaveContext saveContext = this.context;
                        IProgressStatusRange progressRange = this.context.progressRange;
                        IProgressStatusRange progressStatusRange;
                        if (progressRange == null)
                        {
                            progressStatusRange = null;
                        }
                        else
                        {
                            // With no parent range the stored sub-range becomes null, and the
                            // later byte events then have nothing to report to.
                            progressStatusRange = progressRange.GetProgressRange(this.bytesDone * percentPerUnit, (this.bytesDone + entrySize) * percentPerUnit, null);
                        }
                        saveContext.progressStatus = progressStatusRange;
                        IProgressStatusRange currentProgress = this.context.progressStatus;
                        if (currentProgress == null)
                        {
                            return;
                        }
                        // Each entry's sub-range starts at 0 percent, labelled with the entry's
                        // type.
                        currentProgress.Status(0.0, entryType);
                        return;
                    }
                }
                else
                {
                    if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
                    {
                        if (this.context.progressStatus != null)
                        {
                            // The entry's sub-range is disposed and cleared before the next entry
                            // opens its own.
                            this.context.progressStatus.Dispose();
                            this.context.progressStatus = null;
                        }
                        // Added whether or not progress is shown, so the offsets of later entries
                        // stay right.
                        this.bytesDone += entrySize;
                        return;
                    }
                    if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead)
                    {
                        // For example, 30 of 120 bytes read gives 25.0. An unknown total keeps -1,
                        // and then no update is sent.
                        double entryPercent = -1.0;
                        if (e.TotalBytesToTransfer > 0L)
                        {
                            entryPercent = e.BytesTransferred * 100.0 / e.TotalBytesToTransfer;
                        }
                        // The entry's percent is reported inside that entry's sub-range, which
                        // maps it onto the entry's slice of the whole bar.
                        if (entryPercent >= 0.0 && this.context.owner.closing)
                        {
                            IProgressStatusRange progressStatusRange = this.context.progressStatus;
                            if (progressStatusRange == null)
                            {
                                return;
                            }
                            progressStatusRange.Status(entryPercent, entryType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a created entry with its CreateContext so an event for it can be raised later.
        /// </summary>
        private sealed class ParentTimestampUpdate
        {
            public PacFSEntry entry;

            public CreateContext context;

            public ParentTimestampUpdate()
            {
            }

            internal void RaiseVersionChanged()
            {
                // Raises EntryRenamed on the context's owner with the entry's Id and Parent.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.context.owner.EntryRenamed, this.context.owner, new PACEntryEventArgs(this.entry.Id, this.entry.Parent, new object[0]));
            }
        }

        /// <summary>
        /// Pairs an entry with a FieldContext for raising field events about it.
        /// </summary>
        private sealed class FieldEventRaiser
        {
            public PacFSEntry entry;

            public FieldContext context;

            public FieldEventRaiser()
            {
            }

            internal void RaiseFieldAdded()
            {
                // Sends the context's parentId together with the entry's Parent on
                // EntryOldLocationChanged.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.context.owner.EntryOldLocationChanged, this.context.owner, new PACEntryEventArgs(this.context.parentId, this.entry.Parent, new object[0]));
            }

            internal void RaiseFieldRemoved()
            {
                // Same arguments as RaiseFieldAdded, but raised on favoriteRemoved.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.context.owner.favoriteRemoved, this.context.owner, new PACEntryEventArgs(this.context.parentId, this.entry.Parent, new object[0]));
            }
        }

        /// <summary>
        /// Pairs an entry with an ActionContext for raising one event about it.
        /// </summary>
        private sealed class ActionEventRaiser
        {
            public PacFSEntry entry;

            public ActionContext context;

            public ActionEventRaiser()
            {
            }

            internal void RaiseActionChanged()
            {
                // Raises EntryRenamed with the context's parentId and the entry's Parent.
                EventHandlerExt.Raise<PACEntryEventArgs>(this.context.owner.EntryRenamed, this.context.owner, new PACEntryEventArgs(this.context.parentId, this.entry.Parent, new object[0]));
            }
        }

        private sealed partial class LinkCollector
        {
            /// <summary>
            /// Fallback result returned when no subfile link array is given.
            /// </summary>
            public PacLinkRef[] links;

            public string subfileId;

            /// <summary>
            /// Slot for a delegate bound to ResolveLinks, so callers can pass the resolver as a
            /// function.
            /// </summary>
            public Func<string, string, PacSubfileLink[], PacLinkRef[]> LinkSelector;

            /// <summary>
            /// Predicate built on the first use in ResolveLinks and kept for later calls.
            /// </summary>
            public Func<PacSubfileLink, bool> subfileFilter;

            public LinkCollector()
            {
            }

            internal PacLinkRef[] ResolveLinks(string fileId, string version, PacSubfileLink[] subfileLinks)
            {
                // Local copies of the id and version are captured by the projection below, so each
                // built reference carries the values of this call.
                string linkFileId = fileId;
                string linkVersion = version;
                // Keeps the links whose SubfileId equals subfileId and wraps each one with the
                // given file id and version. For example, 3 links with 1 match give a one-element
                // array, and an empty array gives an empty result, not the fallback.
                if (subfileLinks != null)
                {
                    return subfileLinks.Where(this.subfileFilter ?? (this.subfileFilter = new Func<PacSubfileLink, bool>(this.MatchesSubfileId))).Select(delegate(PacSubfileLink link)
                    {
                        return new PacLinkRef
                        {
                            FileId = linkFileId,
                            Version = linkVersion,
                            Link = link
                        };
                    }).ToArray<PacLinkRef>();
                }
                // Only a null link array leads here, returning the preset links unchanged.
                return this.links;
            }

            internal bool MatchesSubfileId(PacSubfileLink link)
            {
                return link.SubfileId == this.subfileId;
            }
        }
    }
}
