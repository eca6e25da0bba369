using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using MelnoTec.Common;
using Ionic.Zip;

namespace MelnoTec.DMS.PAC
{
    /// <summary>
    /// The core of the archive. A PAC file is a 2048-byte header block (<see cref="PacRecord"/>)
    /// followed by zip content: the serialized <see cref="PacState"/> and one entry per file
    /// content and stored version, encrypted with the data password that the archive password
    /// unlocks (<see cref="PacConfiguration.DataKey"/>). While an archive is open for writing,
    /// changes go to a working directory (named in the header): transactions write state
    /// snapshots there, added contents wait there as temporary files in the file log, and
    /// <see cref="CommitChanges"/> writes all of it into the zip content.
    /// </summary>
    public partial class PACFile : IDisposable, IPacArchive
    {
        #region state

        internal PacConfiguration Configuration;
        internal readonly CloneOnReadDictionary<string, PacFSEntry> Entries = new CloneOnReadDictionary<string, PacFSEntry>();
        internal readonly CloneOnReadDictionary<string, PacFileInfo> Files = new CloneOnReadDictionary<string, PacFileInfo>();
        internal readonly CloneOnReadDictionary<string, PacFolderInfo> Folders = new CloneOnReadDictionary<string, PacFolderInfo>();
        internal readonly CloneOnReadDictionary<string, PacMetaField> MetaFields = new CloneOnReadDictionary<string, PacMetaField>();
        internal readonly CloneOnReadDictionary<string, PacSavedQuery> SavedQueries = new CloneOnReadDictionary<string, PacSavedQuery>();

        /// <summary>
        /// Favourites as "id;owner SID" keys.
        /// </summary>
        internal readonly HashSet<string> Favorites = new HashSet<string>();

        /// <summary>
        /// File actions not yet written into the zip content, in the order they were made.
        /// </summary>
        internal readonly CloneableList<PacFileAction> FileLog = new CloneableList<PacFileAction>();
        internal readonly CloneableList<PacJournalEntry> Journal = new CloneableList<PacJournalEntry>();

        /// <summary>
        /// The header; while the archive is open for writing its name is the working directory and
        /// its description tells who has it open.
        /// </summary>
        internal PacRecord Guard;

        /// <summary>
        /// Counter of the last state snapshot in the working directory.
        /// </summary>
        internal ulong SaveCounter;
        internal readonly System.Timers.Timer autoSaveTimer;

        /// <summary>
        /// Fields that file data names but the field list does not hold (data of older archives).
        /// </summary>
        private readonly CloneOnReadDictionary<string, PacMetaField> legacyFields = new CloneOnReadDictionary<string, PacMetaField>();

        /// <summary>
        /// Entries found by id that are not part of the tree: "__pac__", the archive itself.
        /// </summary>
        private readonly CloneOnReadDictionary<string, PacFSEntry> linkEntries = new CloneOnReadDictionary<string, PacFSEntry>();
        private readonly ChangeDetection _changeDetection;
        private readonly SaveContext writeContext;
        private readonly object syncRoot = new object();
        private readonly AutoResetEvent idleEvent = new AutoResetEvent(false);
        private readonly string sessionId = Guid.NewGuid().ToString();
        private int activeReaders;
        private ZipFile zipFile;
        private Stream fileStream;
        private string filePath = string.Empty;

        /// <summary>
        /// The data password the zip entries are encrypted with; null for an archive without one.
        /// </summary>
        private string password;
        private bool readOnlyFlag;
        private bool readOnlyLatched;
        private bool modified;
        private bool closing;
        private bool autoSaveEnabled = true;
        private string cachedFileUserId;
        private static string cachedCurrentUser;
        private static string cachedCurrentUserId;

        /// <summary>
        /// Salt of the key derivation that protects the data password with the archive password.
        /// </summary>
        private static readonly byte[] saltBytes = { 0x50, 0x41, 0x43, 0x58, 0x2d, 0x44, 0x61, 0x74, 0x61, 0x4b, 0x65, 0x79, 0x2d, 0x76, 0x30, 0x32 };

        #endregion

        #region events

        private EventHandler<PACEntryEventArgs> EntryNewLocationChanged;
        private EventHandler<PACEntryEventArgs> EntryOldLocationChanged;
        private EventHandler<PACEntryEventArgs> EntryRenamed;
        private EventHandler<PACEntryEventArgs> favoriteAdded;
        private EventHandler<PACEntryEventArgs> favoriteRemoved;
        private EventHandler<PACEntryEventArgs> lockAcquired;
        private EventHandler<PACEntryEventArgs> lockReleased;
        private EventHandler ModifiedChanged;

        /// <summary>
        /// An entry was created or arrived in a folder.
        /// </summary>
        public event EventHandler<PACEntryEventArgs> ItemAdded { add { EntryNewLocationChanged += value; } remove { EntryNewLocationChanged -= value; } }

        /// <summary>
        /// An entry was removed or left a folder.
        /// </summary>
        public event EventHandler<PACEntryEventArgs> ItemRemoved { add { EntryOldLocationChanged += value; } remove { EntryOldLocationChanged -= value; } }

        public event EventHandler<PACEntryEventArgs> ItemChanged { add { EntryRenamed += value; } remove { EntryRenamed -= value; } }

        public event EventHandler<PACEntryEventArgs> FavoriteAdded { add { favoriteAdded += value; } remove { favoriteAdded -= value; } }

        public event EventHandler<PACEntryEventArgs> FavoriteRemoved { add { favoriteRemoved += value; } remove { favoriteRemoved -= value; } }

        /// <summary>
        /// A lock was set; Params[0] is the <see cref="PacLockInfo"/>.
        /// </summary>
        public event EventHandler<PACEntryEventArgs> LockAdded { add { lockAcquired += value; } remove { lockAcquired -= value; } }

        public event EventHandler<PACEntryEventArgs> LockRemoved { add { lockReleased += value; } remove { lockReleased -= value; } }

        /// <summary>
        /// <see cref="Modified"/> was set.
        /// </summary>
        public event EventHandler Changed { add { ModifiedChanged += value; } remove { ModifiedChanged -= value; } }

        public event EventHandler Disposed;

        public event EventHandler<PACDiskQuotaNotificationArgs> DiskQuotaInformation;

        #endregion

        #region opening and creating

        private PACFile()
        {
            autoSaveTimer = new System.Timers.Timer(Constants.AutoSaveInterval.TotalMilliseconds) { AutoReset = false };
            autoSaveTimer.Elapsed += (sender, e) => AutoSaveElapsed();
            _changeDetection = new ChangeDetection(this);
            writeContext = new SaveContext { owner = this };
        }

        /// <summary>
        /// Opens the archive in the stream, which the archive owns from now on.
        /// </summary>
        public PACFile(IProgressStatus progress, Stream stream, string password, OpenType openType)
            : this()
        {
            fileStream = stream;
            filePath = (stream is FileStream) ? ((FileStream)stream).Name : string.Empty;
            // The archive owns the stream; it is closed when the archive cannot be opened.
            try {
                readOnlyFlag = openType == OpenType.ReadOnly || openType == OpenType.PerformUpgrade || !stream.CanWrite;

                ushort formatVersion;
                stream.Seek(0, SeekOrigin.Begin);
                Guard = HeaderCodec.ReadHeader(stream, out formatVersion);
                if (Guard == null)
                    throw new PacException(-134, formatVersion > 2 ? PacErrorType.FileVersionTooNew : PacErrorType.InvalidFile, filePath);
                if (formatVersion == 1) {
                    // The first format is only checked for a conflicting revision; its content has to
                    // be upgraded.
                    ((IProgressJob)new PacFileReader(stream)).Accept(filePath);
                    throw new PacException(-169, PacErrorType.NeedsUpgrade, filePath);
                }
                // An archive made read-only is opened read-only.
                if (Guard.IsLocked())
                    readOnlyFlag = true;

                // A primary header on opening means the last writer did not close the archive. Its
                // working directory holds a snapshot when changes were not written yet; without the
                // directory it is unknown whether any were.
                string recoveryDir = null;
                if (!readOnlyFlag && Guard.IsPrimary()) {
                    string dir = Guard.GetName();
                    bool dirExists = !String.IsNullOrEmpty(dir) && Directory.Exists(dir);
                    bool recoverable = dirExists && Directory.GetFiles(dir, "state.*.lck").Length > 0;
                    if (recoverable && (openType == OpenType.DoRecovery || openType == OpenType.OverrideReadOnly))
                        recoveryDir = dir;
                    else if ((recoverable || !dirExists) && openType != OpenType.IgnoreRecovery && openType != OpenType.OverrideReadOnly)
                        throw new PacException(-170, recoverable ? PacErrorType.NotClosedRecoverable : PacErrorType.NotClosedNotRecoverable, filePath);
                }

                zipFile = ReadZip(stream);
                PacState state = ReadState(zipFile);
                if (state == null)
                    throw new PacException(-135, PacErrorType.InvalidFile, filePath);
                if (recoveryDir != null) {
                    // The newest snapshot of the unclosed session, with its file log and temporary files.
                    string last = Directory.GetFiles(recoveryDir, "state.*.lck").OrderBy(p => p.Length).ThenBy(p => p, StringComparer.Ordinal).Last();
                    using (var lck = File.OpenRead(last))
                        state = PACTransaction.ReadState(lck);
                    SaveCounter = Convert.ToUInt64(Path.GetFileName(last).Split('.')[1], 16);
                }
                ApplyState(state);

                if (!TryDecryptPayload(password, Configuration.DataKey, out this.password) && openType != OpenType.OverrideReadOnly)
                    throw new PacException(-3, PacErrorType.InvalidPassword);

                if (!readOnlyFlag) {
                    Guard.SetName(recoveryDir ?? CreateWorkingDirectory());
                    Guard.SetDescription(CurrentUser + " (" + Environment.MachineName + ")");
                    Guard.SetPrimary(true);
                    HeaderCodec.WriteHeader(fileStream, Guard);
                    modified = recoveryDir != null;
                }
            }
            catch {
                if (zipFile != null)
                    zipFile.Dispose();
                stream.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Creates a new archive in memory; <see cref="SaveTo"/> writes it to a file. With encrypt
        /// the contents are encrypted with a random data password that the password protects.
        /// </summary>
        public static PACFile NewPac(IProgressStatus progress, string password, bool encrypt = true)
        {
            var pac = new PACFile();
            pac.fileStream = new MemoryStream();
            pac.zipFile = new ZipFile();
            pac.Guard = new PacRecord(1);
            pac.Guard.SetName(pac.CreateWorkingDirectory());
            pac.Guard.SetDescription(CurrentUser + " (" + Environment.MachineName + ")");
            pac.Guard.SetPrimary(true);

            var state = new PacState();
            state.Configuration = new PacConfiguration { Id = Guid.NewGuid().ToString() };
            if (encrypt) {
                byte[] seed = new byte[32];
                using (var rng = new RNGCryptoServiceProvider())
                    rng.GetBytes(seed);
                pac.password = Convert.ToBase64String(seed);
                TryEncryptPayload(password, pac.password, out state.Configuration.DataKey);
            }
            DateTime now = DateTime.Now;
            state.Entries = new[] {
                new PacFSEntry { Id = Constants.RootFolderId, Name = String.Empty, Type = PacFSEntryType.Folder, Timestamp = now },
                new PacFSEntry { Id = Constants.RootFieldGroupId, Name = String.Empty, Type = PacFSEntryType.FieldGroup, Timestamp = now }
            };
            state.Folders = new[] {
                new PacFolderInfo { Id = Constants.RootFolderId, Created = now, CreatedBy = CurrentUser, Fields = new PacFolderField[0], Configuration = new PacStringKeyValue[0] }
            };
            pac.ApplyState(state);
            pac.modified = true;
            return pac;
        }

        /// <summary>
        /// Writes the archive to the file and goes on with that file; the file it was opened from
        /// stays as it was last written.
        /// </summary>
        public void SaveTo(IProgressStatus progress, string filename)
        {
            if (ReadOnly)
                throw new PacException(-118, PacErrorType.ReadOnly);

            lock (syncRoot) {
                lock (this) {
                    Stream previous = fileStream;
                    fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                    filePath = ((FileStream)fileStream).Name;
                    CommitChanges(writeContext, true);
                    if (previous is FileStream) {
                        PacRecord released = Guard.Clone();
                        released.SetName(String.Empty);
                        released.SetDescription(String.Empty);
                        released.SetPrimary(false);
                        HeaderCodec.WriteHeader(previous, released);
                    }
                    previous.Dispose();
                }
            }
            progress.Status(100, tr._("Saved {0}", filename));
        }

        /// <summary>
        /// Reads the id, project and description of the archive in the stream, which is closed
        /// afterwards.
        /// </summary>
        public static PacInfo GetPACInfo(IProgressStatus progress, Stream stream)
        {
            using (stream) {
                string name = (stream is FileStream) ? ((FileStream)stream).Name : string.Empty;
                ushort formatVersion;
                stream.Seek(0, SeekOrigin.Begin);
                if (HeaderCodec.ReadHeader(stream, out formatVersion) == null)
                    throw new PacException(-136, formatVersion > 2 ? PacErrorType.FileVersionTooNew : PacErrorType.InvalidFile, name);
                using (ZipFile zip = ReadZip(stream)) {
                    PacState state = ReadState(zip);
                    if (state == null || state.Configuration == null)
                        throw new PacException(-137, PacErrorType.InvalidFile, name);
                    return new PacInfo { Id = state.Configuration.Id, Project = state.Configuration.Project, Description = state.Configuration.Description };
                }
            }
        }

        private static ZipFile ReadZip(Stream stream)
        {
            stream.Seek(2048, SeekOrigin.Begin);
            var content = new BoundedStream(stream, stream.Length - 2048);
            return content.Length == 0 ? new ZipFile() : ZipFile.Read(content);
        }

        private static PacState ReadState(ZipFile zip)
        {
            ZipEntry entry = zip[Constants.StateFileName];
            if (entry == null)
                return null;
            using (var data = new MemoryStream()) {
                entry.Extract(data);
                data.Position = 0;
                return PACTransaction.ReadState(data);
            }
        }

        private void ApplyState(PacState state)
        {
            Configuration = state.Configuration ?? new PacConfiguration();
            foreach (var e in state.Entries ?? new PacFSEntry[0])
                Entries.Add(e.Id, e);
            foreach (var f in state.Files ?? new PacFileInfo[0])
                Files.Add(f.Id, f);
            foreach (var f in state.Folders ?? new PacFolderInfo[0])
                Folders.Add(f.Id, f);
            foreach (var f in state.Fields ?? new PacMetaField[0])
                MetaFields.Add(f.Id, f);
            foreach (var q in state.SavedQueries ?? new PacSavedQuery[0])
                SavedQueries.Add(q.QueryID, q);
            foreach (var f in state.Favorites ?? new PacFavorite[0])
                Favorites.Add(f.Id + ";" + f.Owner);
            FileLog.AddRange(state.FileLog ?? new PacFileAction[0]);
            Journal.AddRange(state.Journal ?? new PacJournalEntry[0]);

            var unregistered = new UnregisteredFieldFilter { Owner = this };
            foreach (var data in Files.Values.Where(f => f.FieldData != null).SelectMany(f => f.FieldData).Where(unregistered.IsNotRegistered))
                legacyFields[data.FieldId] = new PacMetaField { Id = data.FieldId };
            linkEntries["__pac__"] = new PacFSEntry { Id = "__pac__", Name = Configuration.Project, Type = PacFSEntryType.FolderLink, LinkTo = Constants.RootFolderId, Timestamp = DateTime.Now };
        }

        private PacState CurrentState()
        {
            var state = new PacState();
            state.Configuration = Configuration.Clone();
            state.Entries = Entries.Values.ToArray();
            state.Files = Files.Values.ToArray();
            state.Folders = Folders.Values.ToArray();
            state.Fields = MetaFields.Values.ToArray();
            state.Favorites = FavoriteExtensions.ToFavoriteArray(Favorites);
            state.FileLog = new PacFileAction[0];
            state.Journal = Journal.ToArray();
            state.SavedQueries = SavedQueries.Values.ToArray();
            return state;
        }

        private string CreateWorkingDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "PAC_" + sessionId);
            Directory.CreateDirectory(dir);
            return dir;
        }

        #endregion

        #region writing

        /// <summary>
        /// Writes the state and the file log into the zip content behind the header. Without
        /// force nothing is written when nothing changed.
        /// </summary>
        private void CommitChanges(SaveContext context, bool force)
        {
            lock (syncRoot) {
                lock (this) {
                    if (ReadOnly || (!force && !modified && FileLog.Count == 0))
                        return;
                    while (Thread.VolatileRead(ref activeReaders) > 0)
                        idleEvent.WaitOne(100);

                    string tempZip = TempFileName();
                    try {
                        foreach (PacFileAction action in FileLog)
                            ApplyFileAction(action);
                        using (var state = new MemoryStream()) {
                            PACTransaction.WriteState(CurrentState(), state);
                            zipFile.UpdateEntry(Constants.StateFileName, state.ToArray());
                        }
                        if (context.progressRange != null) {
                            var handler = new SaveProgressHandler { context = context, totalCount = Math.Max(1, CurrentSize()) };
                            zipFile.SaveProgress += handler.OnSaveProgress;
                        }
                        zipFile.Save(tempZip);
                        zipFile.Dispose();

                        // The header first, then the zip content behind it.
                        HeaderCodec.WriteHeader(fileStream, Guard);
                        fileStream.SetLength(2048);
                        fileStream.Seek(2048, SeekOrigin.Begin);
                        using (var content = File.OpenRead(tempZip))
                            content.CopyTo(fileStream);
                        fileStream.Flush();
                        zipFile = ReadZip(fileStream);

                        // The written archive holds everything the working directory held.
                        foreach (PacFileAction action in FileLog.Where(p => p.Operation == PacFileOp.Add && p.TempName != null))
                            File.Delete(action.TempName);
                        FileLog.Clear();
                        foreach (string snapshot in Directory.GetFiles(Guard.GetName(), "state.*.lck"))
                            File.Delete(snapshot);
                        WriteJournal(false);
                        modified = false;
                    }
                    finally {
                        File.Delete(tempZip);
                    }
                }
            }
        }

        private void ApplyFileAction(PacFileAction action)
        {
            switch (action.Operation) {
                case PacFileOp.Add:
                    if (zipFile.ContainsEntry(action.DstName))
                        zipFile.RemoveEntry(action.DstName);
                    string tempName = action.TempName;
                    ZipEntry entry = zipFile.AddEntry(action.DstName, name => File.OpenRead(tempName),
                        DelegateCache.ZipCloseHandler ?? (DelegateCache.ZipCloseHandler = (name, stream) => stream.Dispose()));
                    if (!String.IsNullOrEmpty(password)) {
                        entry.Encryption = EncryptionAlgorithm.WinZipAes256;
                        entry.Password = password;
                    }
                    break;
                case PacFileOp.Delete:
                    if (zipFile.ContainsEntry(action.DstName))
                        zipFile.RemoveEntry(action.DstName);
                    break;
                case PacFileOp.Rename:
                    ZipEntry source = zipFile[action.SrcName];
                    if (source != null) {
                        if (zipFile.ContainsEntry(action.DstName))
                            zipFile.RemoveEntry(action.DstName);
                        source.FileName = action.DstName;
                    }
                    break;
            }
        }

        /// <summary>
        /// Counts a finished write in the header; closed marks an archive that was made read-only.
        /// </summary>
        private void WriteJournal(bool closed)
        {
            Guard.SetVersion(Guard.GetVersion() + 1);
            if (closed)
                Guard.SetClosed(true);
            HeaderCodec.WriteHeader(fileStream, Guard);
        }

        private void AutoSaveElapsed()
        {
            if (!AutoSave || closing)
                return;
            try {
                CommitChanges(writeContext, false);
            }
            catch (Exception ex) {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Progress of the final save when the archive is disposed.
        /// </summary>
        public IProgressStatusRange BackgroundSavingProgress
        {
            get { return writeContext.progressRange; }
            set { writeContext.progressRange = value; }
        }

        #endregion

        #region file actions

        /// <summary>
        /// Adds a file action to the file log; it reaches the zip content with the next commit.
        /// </summary>
        private void EnqueueAction(PacFileAction action)
        {
            action.Timestamp = DateTime.Now.ToMonotonicMicroseconds(0);
            FileLog.Add(action);
        }

        private void PerformFileAction(PacFileAction action)
        {
            EnqueueAction(action);
        }

        private void Process(PacFileAction action)
        {
            EnqueueAction(action);
        }

        /// <summary>
        /// Where the data of a subfile is now: an action with a temporary file (Create), a Delete,
        /// or the zip entry to read (SrcName).
        /// </summary>
        private PacFileAction LookupZipFile(string name)
        {
            return LookupZipFile(name, UInt64.MaxValue);
        }

        private PacFileAction LookupZipFile(string name, ulong before)
        {
            var filter = new ActionTimestampFilter { dstName = name, timestampLimit = before };
            PacFileAction last = FileLog.LastOrDefault(filter.MatchesDstBefore);
            if (last == null)
                return new PacFileAction { DstName = name, SrcName = name, Operation = PacFileOp.Copy };
            if (last.Operation == PacFileOp.Rename || last.Operation == PacFileOp.Copy)
                return LookupZipFile(last.SrcName, last.Timestamp);
            if (last.Operation == PacFileOp.Add)
                return new PacFileAction { DstName = name, TempName = last.TempName, Operation = PacFileOp.Create, Timestamp = last.Timestamp };
            return last;
        }

        /// <summary>
        /// A new empty file in the working directory.
        /// </summary>
        private string TempFileName()
        {
            string name = Path.Combine(Guard.GetName(), Guid.NewGuid().ToString("N") + ".tmp");
            File.Create(name).Dispose();
            return name;
        }

        private static string PACFilesystemEntryToSubfileName(PacFSEntry entry)
        {
            return BuildVersionedName(entry.Id, null);
        }

        #endregion

        #region helpers of the other pieces

        internal PacFileInfo GetFileInfo(string id)
        {
            return Files[id];
        }

        /// <summary>
        /// Path of a folder from the root, "\" for the root itself.
        /// </summary>
        private string FolderPath(string id)
        {
            var names = new List<string>();
            PacFSEntry entry;
            while (id != null && Entries.TryGetValue(id, out entry) && entry.Parent != null) {
                names.Insert(0, entry.Name);
                id = entry.Parent;
            }
            return "\\" + String.Join("\\", names);
        }

        private string GetPath(string id)
        {
            return FolderPath(id);
        }

        /// <summary>
        /// True for field data of a field the archive does not know.
        /// </summary>
        private bool HasFieldValue(PacFieldData data)
        {
            return !MetaFields.ContainsKey(data.FieldId);
        }

        private bool HasMetadataValue(PacFieldData data)
        {
            return HasFieldValue(data);
        }

        private static bool FieldDataEqual(PacFieldData[] a, PacFieldData[] b)
        {
            if (a == null || b == null)
                return a == b;
            return a.Length == b.Length && a.Zip(b, (x, y) => x.FieldId == y.FieldId && x.Data == y.Data && x.Flags.Equals(y.Flags)).All(p => p);
        }

        private static bool CompareFieldData(PacFieldData[] a, PacFieldData[] b)
        {
            return FieldDataEqual(a, b);
        }

        private void RaiseFileChanged(string id)
        {
            PacFSEntry entry;
            lock (this) {
                if (!Entries.TryGetValue(id, out entry))
                    return;
            }
            EntryRenamed.Raise(this, new PACEntryEventArgs(entry.Id, entry.Parent));
        }

        /// <summary>
        /// The current user's favourites changed.
        /// </summary>
        private void SendXmlDocumentStateChange(bool added)
        {
            (added ? favoriteAdded : favoriteRemoved).Raise(this, new PACEntryEventArgs(null, null));
        }

        /// <summary>
        /// The settings of the root folder.
        /// </summary>
        public Dictionary<string, string> ConfigurationDict
        {
            get {
                var result = new Dictionary<string, string>();
                lock (this) {
                    if (Folders.ContainsKey(Constants.RootFolderId) && Folders[Constants.RootFolderId].Configuration != null)
                        foreach (PacStringKeyValue item in Folders[Constants.RootFolderId].Configuration)
                            result[item.Key] = item.Value;
                }
                return result;
            }
        }

        /// <summary>
        /// The journal, oldest entry first.
        /// </summary>
        public IEnumerable<PacJournalEntry> GetJournalEntries()
        {
            return new JournalEntryEnumerator(-2) { Owner = this };
        }

        #endregion

        #region disk quota

        /// <summary>
        /// Bytes of the stored contents; a version sharing another version's data counts once.
        /// </summary>
        private long CurrentSize()
        {
            lock (this) {
                PacFileInfo[] files = Files.Values.ToArray();
                return files.Sum(DelegateCache.FileInfoSizeSelector ?? (DelegateCache.FileInfoSizeSelector = DelegateCache.Instance.FileInfoSizeIfUnversioned))
                    + files.Where(p => p.Versions != null).Sum(DelegateCache.FileInfoSizeSelectorAlt ?? (DelegateCache.FileInfoSizeSelectorAlt = DelegateCache.Instance.SumVersionSizes));
            }
        }

        /// <summary>
        /// Free bytes on the drive of the archive (of the working directory before it has a file).
        /// </summary>
        private long FreeSpace()
        {
            try {
                string location = String.IsNullOrEmpty(filePath) ? Guard.GetName() : filePath;
                return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(location))).AvailableFreeSpace;
            }
            catch (Exception ex) {
                Logging.WriteException(ex);
                return Int64.MaxValue;
            }
        }

        /// <summary>
        /// Refuses a change that needs more bytes than the drive has left.
        /// </summary>
        private void CheckDiskQuotaHard(long additionalBytes)
        {
            if (FreeSpace() - additionalBytes <= 0)
                throw new PacException(-159, PacErrorType.DiscQuotaExceeded);
        }

        /// <summary>
        /// Reports the quota when the archive uses most of the space it can have.
        /// </summary>
        public void CheckDiskQuotaSoft()
        {
            long free = FreeSpace();
            if (free == Int64.MaxValue)
                return;
            long size = CurrentSize();
            long quota = size + free;
            if (size < quota * Constants.DiskQuotaWarnLevel)
                return;
            var args = new Dictionary<string, string>();
            args[PACDiskQuotaNotification.CurrentSize] = size.ToString();
            args[PACDiskQuotaNotification.DiskQuota] = quota.ToString();
            DiskQuotaInformation.Raise(this, new PACDiskQuotaNotificationArgs(args));
        }

        private void OnQuotaChanged(long sizeDifference)
        {
            if (sizeDifference > 0)
                CheckDiskQuotaSoft();
        }

        #endregion

        #region current user

        private enum NameFormat
        {
            NameDisplay = 3,
        }

        [DllImport("secur32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetUserNameExW")]
        private static extern byte GetUserNameExW(NameFormat nameFormat, StringBuilder userName, ref uint userNameSize);

        /// <summary>
        /// secur32 exists on Windows only; elsewhere the name is not found, as on a machine without
        /// a directory, and CurrentUser goes on with its fallbacks.
        /// </summary>
        private static int GetUserNameEx(NameFormat nameFormat, StringBuilder userName, ref uint userNameSize)
        {
            try {
                return GetUserNameExW(nameFormat, userName, ref userNameSize);
            }
            catch (DllNotFoundException) {
                return 0;
            }
            catch (EntryPointNotFoundException) {
                return 0;
            }
        }

        /// <summary>
        /// Kept apart from CurrentUser, so that a missing directory services assembly fails here,
        /// inside CurrentUser's fallback, and not when CurrentUser itself is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CurrentPrincipalDisplayName()
        {
            return UserPrincipal.Current.DisplayName;
        }

        /// <summary>
        /// The SID of the current user; the account name where the platform has no SID.
        /// </summary>
        private static string CurrentUserSid()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            try {
                return identity.User.Value;
            }
            catch (NotImplementedException) {
                return identity.Name;
            }
        }

        #endregion

        #region closure classes

        private sealed class SaveContext
        {
            public PACFile owner;

            /// <summary>
            /// Progress of the whole save, given by the caller.
            /// </summary>
            public IProgressStatusRange progressRange;

            /// <summary>
            /// Progress of the entry being written.
            /// </summary>
            public IProgressStatusRange progressStatus;
        }

        private sealed class CreateContext
        {
            public PACFile owner;
        }

        private sealed class FieldContext
        {
            public PACFile owner;
            public string parentId;
        }

        private sealed class ActionContext
        {
            public PACFile owner;
            public string parentId;
        }

        private sealed class EntryContext
        {
            public PACFile owner;
        }

        private sealed partial class SubfileLinkCheck
        {
            public PacSubfileLink Link;
        }

        private sealed partial class JournalEntryEnumerator
        {
            /// <summary>
            /// State 0 takes a copy of the journal, 1 is paused after an entry, -1 finished and -2
            /// not started or disposed. Only entries whose action matches pattern are returned,
            /// all of them without a pattern.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                switch (this.state) {
                    case 0:
                        this.state = -1;
                        lock (this.Owner) {
                            this.entries = this.Owner.Journal.Select(DelegateCache.JournalEntryCloner ?? (DelegateCache.JournalEntryCloner = DelegateCache.Instance.CloneJournalEntry)).ToArray();
                        }
                        this.generation = (uint)this.entries.Length;
                        this.index = 0;
                        break;
                    case 1:
                        this.state = -1;
                        this.index++;
                        break;
                    default:
                        return false;
                }
                while (this.index < this.entries.Length) {
                    PacJournalEntry entry = this.entries[this.index];
                    if (this.pattern == null || this.pattern.IsMatch(entry.Action ?? String.Empty)) {
                        this.currentEntry = entry;
                        this.state = 1;
                        return true;
                    }
                    this.index++;
                }
                return false;
            }
        }

        private sealed partial class ObjectAddrEnumerator
        {
            /// <summary>
            /// Runs the keyword search for the keys (fileNames) with the operator (filter) and
            /// returns the addresses found, only those in parentFolder when it is set.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                bool handled = false;
                try {
                    switch (this.state) {
                        case 0:
                            this.state = -1;
                            this.searchEnumerator = this.Owner._changeDetection.MatchKeywords(this.fileNames, this.filter).GetEnumerator();
                            this.state = -3;
                            break;
                        case 1:
                            this.state = -3;
                            break;
                        default:
                            handled = true;
                            return false;
                    }
                    while (this.searchEnumerator.MoveNext()) {
                        PacObjectAddr addr = this.searchEnumerator.Current.First;
                        if (this.parentFolder != null) {
                            PacFSEntry entry;
                            if (!this.Owner.Entries.TryGetValue(addr.FileGUID, out entry) || entry.Parent != this.parentFolder)
                                continue;
                        }
                        this.current = addr;
                        this.state = 1;
                        handled = true;
                        return true;
                    }
                    this.ReleaseEnumerator();
                    this.searchEnumerator = null;
                    handled = true;
                    return false;
                }
                finally {
                    if (!handled)
                        ((IDisposable)this).Dispose();
                }
            }
        }

        /// <summary>
        /// Answers the searches over field values and queues the removal of subfiles.
        /// </summary>
        private sealed class ChangeDetection
        {
            private readonly PACFile owner;

            public ChangeDetection(PACFile owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Removes the subfile from the zip content with the next commit.
            /// </summary>
            internal void Delete(string subfileName)
            {
                owner.QueueDeleteFile(subfileName);
            }

            /// <summary>
            /// The values of one field on all files and versions; the caller compares them with
            /// the key.
            /// </summary>
            internal IEnumerable<FieldValue> PerformSearch(string fieldId, string key, string op)
            {
                var values = new List<FieldValue>();
                lock (owner) {
                    string type = owner.MetaFields.ContainsKey(fieldId) ? (owner.MetaFields[fieldId].Type ?? String.Empty).ToUpperInvariant() : String.Empty;
                    foreach (PacFileInfo file in owner.Files.Values) {
                        foreach (PacFieldData data in file.EnumerateFileFieldData(fieldId))
                            values.Add(new FieldValue { RecordID = file.Id, VersionID = data.Flags.HasAllFlag(PacFieldDataFlags.Internal) ? "0" : null, Datatype = type, Keyword = data.Data });
                        foreach (PacVersionInfo version in file.Versions ?? new PacVersionInfo[0])
                            foreach (PacFieldData data in version.EnumerateVersionFieldData(fieldId))
                                values.Add(new FieldValue { RecordID = file.Id, VersionID = version.Version, Datatype = type, Keyword = data.Data });
                    }
                }
                return values;
            }

            /// <summary>
            /// Files and versions whose field values hold every key as a keyword.
            /// </summary>
            internal IEnumerable<PacObjectAddr> PerformSearch(List<string> keys, string op)
            {
                return new ObjectAddrEnumerator(-2) { Owner = owner, FileNamesSource = keys, Filter = op };
            }

            /// <summary>
            /// The addresses whose keywords hold every key: the whole keyword with "=", else its
            /// start. A file's own field values give an address without version.
            /// </summary>
            internal IEnumerable<ComparablePair<PacObjectAddr, string>> MatchKeywords(List<string> keys, string op)
            {
                var keywords = new List<KeyValuePair<PacObjectAddr, string[]>>();
                lock (owner) {
                    foreach (PacFileInfo file in owner.Files.Values) {
                        keywords.Add(new KeyValuePair<PacObjectAddr, string[]>(new PacObjectAddr { FileGUID = file.Id }, Tokenize(file.FieldData)));
                        foreach (PacVersionInfo version in file.Versions ?? new PacVersionInfo[0])
                            keywords.Add(new KeyValuePair<PacObjectAddr, string[]>(new PacObjectAddr { FileGUID = file.Id, Version = version.Version }, Tokenize(version.FieldData)));
                    }
                }
                var found = new SortedIntersector<PacObjectAddr>();
                foreach (string key in keys) {
                    string word = key.ToLower();
                    var hits = keywords.Where(p => p.Value.Any(k => op == "=" ? k == word : k.StartsWith(word))).Select(p => p.Key).OrderBy(p => p).ToList();
                    if (!found.IntersectWith(hits))
                        break;
                }
                return (found.GetItems() ?? new PacObjectAddr[0]).Select(p => new ComparablePair<PacObjectAddr, string>(p, Constants.SEARCHSTRING_ID)).ToArray();
            }

            private static string[] Tokenize(PacFieldData[] data)
            {
                if (data == null)
                    return new string[0];
                return data.Where(p => !String.IsNullOrEmpty(p.Data)).SelectMany(p => SearchKeywordTokenizer.Tokenize(p.Data)).ToArray();
            }
        }

        #endregion
    }
}
