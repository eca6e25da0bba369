/*
 * Wraps changes to a PACFile in a transaction that holds the file's monitor from construction
 * until commit or rollback. The constructor snapshots the configuration and collections, and
 * RollbackTransaction restores them. CommitTransaction on the outermost transaction writes the
 * live state to a new state.<hex>.lck file through WriteState. Nested transactions on one file are
 * numbered by depth in a shared static map, and only the innermost may commit or roll back. Commit
 * or dispose must run on the creating thread, because Monitor.Exit requires it.
 */
using MelnoTec.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace MelnoTec.DMS.PAC
{
    public class PACTransaction : IDisposable
    {
        #region Constructor/Destructor
        public PACTransaction(PACFile file)
        {
            // This check runs before the monitor is taken, so a read-only archive never holds a
            // lock.
            if (file.ReadOnly)
                throw new PacException(-91, PacErrorType.ReadOnly);
            System.Threading.Monitor.Enter(file);
            // A first transaction gets depth 0. A nested one raises the stored depth, for example
            // from 0 to 1, and keeps that value as its own.
            if (TransactionCountForFile.ContainsKey(file))
            {
                TransactionCount = ++TransactionCountForFile[file];
            }
            else
            {
                TransactionCount = 0;
                TransactionCountForFile[file] = 0;
            }
            File = file;
            State = new PacState();
            // The configuration is cloned so that later edits to the live configuration do not
            // reach the snapshot.
            State.Configuration = File.Configuration.Clone();
            State.Entries = File.Entries.ToValueArray();
            State.Files = File.Files.ToValueArray();
            State.Folders = File.Folders.ToValueArray();
            State.Fields = File.MetaFields.ToValueArray();
            State.FileLog = File.FileLog.ToArray();
            State.Journal = File.Journal.ToArray();
            State.SavedQueries = File.SavedQueries.ToValueArray();
            State.Favorites = FavoriteExtensions.ToFavoriteArray(File.Favorites);
        }

        /// <summary>
        /// Maps each archive to the depth of its innermost open transaction. An archive's entry is
        /// read and changed only while that archive's monitor is held; other archives change the
        /// map from other threads at the same time.
        /// </summary>
        static ConcurrentDictionary<PACFile, int> TransactionCountForFile = new ConcurrentDictionary<PACFile, int>();

        ~PACTransaction()
        {
            Dispose(false);
        }
        #endregion // Constructor/Destructor

        #region Methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose rolls back; the finalizer does nothing. After a commit or
        /// rollback File is null, so this rollback returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                RollbackTransaction();
            }
        }

        public void CommitTransaction()
        {
            if (File == null)
                return;
            // Only the innermost open transaction may commit. For example, with an outer
            // transaction at depth 0 and an inner one at depth 1, the map holds 1, so an outer
            // commit sees 1 != 0, releases its lock and throws.
            if (TransactionCountForFile[File] != TransactionCount)
            {
                ReleaseLock();
                throw new PacException(-90, PacErrorType.InternalError);
            }
            // A nested commit only releases its lock, so an outer rollback still restores the
            // outer snapshot. Only depth 0 writes to disk, and a failed write undoes every change
            // before throwing.
            if (TransactionCount == 0 && !SaveLocked())
            {
                RollbackTransaction();
                throw new PacException(-77, PacErrorType.WriteError);
            }
            ReleaseLock();
        }

        private bool SaveLocked()
        {
            var save = File.SaveCounter;
            string saveFileName;
            // The new counter is derived from the current time and save + 1, and its lowercase hex
            // names the file, so a counter of 255 gives state.ff.lck in the Guard's directory.
            var newSave = PacExtensions.ToMonotonicMicroseconds(DateTime.Now, save + 1);
            saveFileName = string.Format("{0:x}", newSave);
            byte[] saveData;
            var file = UtilityFunctions.PathFileCombine(File.Guard.GetName(), @"state." + saveFileName + @".lck");
            try // Versuchen zu speichern
            {
                // The root folder's modification stamp is set before the snapshot is taken, so it
                // is part of the saved state.
                var folder = File.Folders[Constants.RootFolderId];
                folder.Modified = DateTime.Now;
                folder.ModifiedBy = PACFile.CurrentUser;
                var pacState = new PacState();
                pacState.Configuration = File.Configuration.Clone();
                pacState.Entries = File.Entries.Values.ToArray();
                pacState.Files = File.Files.Values.ToArray();
                pacState.Folders = File.Folders.Values.ToArray();
                pacState.Fields = File.MetaFields.Values.ToArray();
                pacState.Favorites = FavoriteExtensions.ToFavoriteArray(File.Favorites);
                pacState.FileLog = File.FileLog.ToArray();
                pacState.Journal = File.Journal.ToArray();
                pacState.SavedQueries = File.SavedQueries.Values.ToArray();
                // The state is serialized fully into memory first, so serializer errors occur
                // before the file is created.
                using (var strm = new MemoryStream())
                {
                    WriteState(pacState, strm);
                    saveData = strm.ToArray();
                }
                using (var saveFile = System.IO.File.Create(file))
                {
                    saveFile.Write(saveData, 0, saveData.Length);
                    saveFile.Close();
                }
                // The counter advances only after the file has been written, and the auto-save
                // timer restarts from this save.
                File.SaveCounter = newSave;
                if (File.AutoSave)
                {
                    File.autoSaveTimer.Stop();
                    File.autoSaveTimer.Start();
                }
                // The previous state file is removed only after the new one exists. A failure to
                // delete it is logged and does not fail the save.
                if (save > 0) // Im Erfolgsfall alte .lck-Datei löschen
                {
                    saveFileName = string.Format("{0:x}", save);
                    try
                    {
                        System.IO.File.Delete(UtilityFunctions.PathFileCombine(File.Guard.GetName(), @"state." + saveFileName + @".lck"));
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return false;
            };
            return true;
        }

        public void RollbackTransaction()
        {
            if (File == null)
                return;
            if (TransactionCountForFile[File] != TransactionCount)
            {
                ReleaseLock();
                throw new PacException(-89, PacErrorType.InternalError);
            }
            // Each collection is cleared and refilled from the snapshot, keyed by Id, or by
            // QueryID for saved queries.
            File.Configuration = State.Configuration;
            File.Entries.Clear();
            foreach (var X in State.Entries)
                File.Entries.Add(X.Id, X);
            File.Files.Clear();
            foreach (var X in State.Files)
                File.Files.Add(X.Id, X);
            File.Folders.Clear();
            foreach (var X in State.Folders)
                File.Folders.Add(X.Id, X);
            File.MetaFields.Clear();
            foreach (var X in State.Fields)
                File.MetaFields.Add(X.Id, X);
            File.Favorites.Clear();
            // Favourites are stored as "Id;Owner" keys.
            foreach (var X in State.Favorites)
                File.Favorites.Add(X.Id + ';' + X.Owner);
            File.FileLog.Clear();
            foreach (var X in State.FileLog)
                File.FileLog.Add(X);
            File.Journal.Clear();
            foreach (var X in State.Journal)
                File.Journal.Add(X);
            File.SavedQueries.Clear();
            foreach (var X in State.SavedQueries)
                File.SavedQueries.Add(X.QueryID, X);
            ReleaseLock();
        }

        private void ReleaseLock()
        {
            if (File != null)
            {
                // The outermost transaction removes the file's entry, and a nested one lowers the
                // depth by one. Setting File to null afterwards makes later Commit, Rollback and
                // Dispose calls return at once.
                if (TransactionCount == 0)
                    TransactionCountForFile.TryRemove(File, out _);
                else
                    TransactionCountForFile[File]--;
                System.Threading.Monitor.Exit(File);
                File = null;
            }
        }
        #endregion // Methods

        #region Private Members
        private PACFile File = null;

        private PacState State = null;

        private int TransactionCount = 0;
        #endregion // Private Members

        /// <summary>
        /// These are thread-static and created on first use, so each thread has its own serializer
        /// and writer settings.
        /// </summary>
        [ThreadStatic]
        static DataContractSerializer m_stateSerializer;
        [ThreadStatic]
        static XmlWriterSettings m_serWriterSettings;

        static DataContractSerializer StateSerializer() => m_stateSerializer ?? (m_stateSerializer = new DataContractSerializer(typeof(PacState)));

        /// <summary>
        /// With CheckCharacters off, characters that are invalid in XML can still be written.
        /// Entitize writes line breaks as character entities so they survive being read back.
        /// </summary>
        static XmlWriterSettings SerWriterSettings() => m_serWriterSettings ?? (m_serWriterSettings = new XmlWriterSettings { CheckCharacters = false, NewLineHandling = NewLineHandling.Entitize });

        internal static void WriteState(PacState state, Stream stream)
        {
            using (var writer = XmlWriter.Create(stream, SerWriterSettings()))
                StateSerializer().WriteObject(writer, state);
        }

        internal static PacState ReadState(Stream stream) => (PacState)StateSerializer().ReadObject(stream);
    }
}
