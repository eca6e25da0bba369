using System;
using System.Collections.Generic;
using System.Linq;

using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Implementiert den Export-Basisjob
    /// </summary>
    internal class RecursiveExportJob
    {
        /// <summary>
        /// Knoten.
        /// </summary>
        FileSystemEntry m_parent;
        /// <summary>
        /// Art der Knoten.
        /// </summary>
        private FileSystemEntryType m_types;
        /// <summary>
        /// Connection used to list child entries and to check the NO_SUBFILES permission.
        /// </summary>
        private DMSConnection m_connection;
        /// <summary>
        /// Fortschrittsaggregat
        /// </summary>
        private IProgressStatus m_progress;
        /// <summary>
        /// Pfad vom Start zurm aktuellen Element.
        /// </summary>
        public List<FileSystemEntry> m_path = new List<FileSystemEntry>();
        /// <summary>
        /// With NO_SUBFILES set, the Subfile and DeletedFile flags are stripped from the requested
        /// types, so these entries are never listed.
        /// </summary>
        public RecursiveExportJob(IProgressStatus progress, DMSConnection connection, FileSystemEntry parent, FileSystemEntryType types)
        {
            // Ohne Zugriff auf Unterdateien werden weder Unterdateien noch gelöschte Dateien abgefragt.
            if (connection.Configuration.HasPermission(DMSConnection.NO_SUBFILES))
            {
                if (types.HasFlag(FileSystemEntryType.Subfile))
                    types &= ~FileSystemEntryType.Subfile;
                if (types.HasFlag(FileSystemEntryType.DeletedFile))
                    types &= ~FileSystemEntryType.DeletedFile;
            }
            this.m_parent = parent;
            this.m_types = types;
            this.m_connection = connection;
            this.m_progress = progress;
        }
        /// <summary>
        /// Gibt den Anfang des Verzeichnisbaums an.
        /// </summary>
        public FileSystemEntry Parent { get { return m_parent;} set { m_parent = value;} }
        /// <summary>
        /// Führt einen Job aus in dem der Verzeichnisbaum rekursiv gemäß den vorgegebenen internen Algorithmus durchsucht wird.
        /// </summary>
        public void Run()
        {
            // Clearing the path allows the same instance to run again after a walk that ended by
            // exception.
            this.m_path.Clear();
            this.IterateContainer(this.Parent);
        }
        /// <summary>
        /// Gibt den Inhalt von 'm_path' zurück.
        /// </summary>
        public List<FileSystemEntry> Path { get { return this.m_path; } }
        /// <summary>
        /// Wird für jeden untergeordneten Knoten aufgerufen, der kein Container ist.
        /// </summary>
        public virtual void IterateChild(FileSystemEntry entry)
        {
        }
        /// <summary>
        /// Wird beim Verlassen eines Containers aufgerufen.
        /// </summary>
        public virtual void LeaveContainer(FileSystemEntry entry)
        {
        }
        /// <summary>
        /// Gibt den Inhalt von 'm_connection' zurück.
        /// </summary>
        public DMSConnection Connection { get { return this.m_connection; } }

        /// <summary>
        /// Durchsucht den Verzeichnisbaum rekursiv.
        /// </summary>
        /// <param name="parent">Ausgangspunkt der Suche</param>
        /// <returns>Gibt 'true' zurück wenn die Suche erfolgreich beendet wurde.</returns>
        /// <exception cref="OperationCanceledException">Exception kann auftreten wenn das Cancelflag gesetzt ist und der Export unterbrochen werden soll.</exception>
        protected bool IterateContainer(FileSystemEntry parent)
        {
            // Cancellation surfaces as OperationCanceledException rather than as a false return,
            // so callers must catch it.
            if (m_progress.Cancel)
                throw new OperationCanceledException();
            // A skipped container is counted as success, so its siblings are still walked; no
            // LeaveContainer call follows, and the override must undo its own state.
            if (!EnterContainer(parent))
                return true;
            // The container is on Path only while its children are processed; the finally block
            // removes it again.
            Path.Add(parent);
            try
            {
                // A null result, a denied result or null entries all end this branch as success,
                // and LeaveContainer still runs.
                EntriesResult children = m_connection.GetChildEntries(parent.Id, m_types);
                if (children == null)
                    return true;
                if (children.PermissionDenied)
                {
                    PermissionDenied(parent);
                    return true;
                }
                else if (children.Entries == null)
                    return true;
                // ContainerChildren sees all children before any recursion, so overrides can batch
                // lookups for the subfolders.
                this.ContainerChildren(parent, children.Entries);
                // Containers are walked before plain children, both sorted by name, which keeps
                // the export order stable between runs.
                foreach (FileSystemEntry container in children.Entries.Where(e => (e.Type & FileSystemEntryType.ContainerMask) != 0).OrderBy(e => e.Name))
                {
                    if (m_progress.Cancel)
                        throw new OperationCanceledException();
                    // A false return from a subtree stops the whole walk; the shown overrides
                    // never return false here.
                    if (!IterateContainer(container))
                        return false;
                }
                // Children
                foreach (FileSystemEntry child in children.Entries.Where(e => (e.Type & FileSystemEntryType.ChildMask) != 0).OrderBy(e => e.Name))
                {
                    if (m_progress.Cancel)
                        throw new OperationCanceledException();
                    IterateChild(child);
                }
                return true;
            }
            finally
            {
                // Runs on success, on early return and on exception, so Path and the override
                // stacks stay balanced with EnterContainer.
                Path.RemoveAt(Path.Count - 1);
                LeaveContainer(parent);
            }
        }

        /// <summary>
        /// Wird beim Betreten eines Containers aufgerufen.
        /// </summary>
        /// <returns>'false' wenn der Container übersprungen werden soll.</returns>
        public virtual bool EnterContainer(FileSystemEntry parent)
        {
            return true;
        }
        /// <summary>
        /// Gibt den Hinweis auf eine unzureichende Berechtigung für den vorgesehenen Job aus.
        /// </summary>
        /// <param name="entry">Knoten.</param>
        public virtual void PermissionDenied(FileSystemEntry entry)
        {

        }
        /// <summary>
        /// Wird mit allen untergeordneten Knoten eines Containers aufgerufen, bevor diese verarbeitet werden.
        /// </summary>
        /// <param name="parent">Der übergeordnete Knoten.</param>
        /// <param name="children">Die untergeordneten Knoten.</param>
        public virtual void ContainerChildren(FileSystemEntry parent, FileSystemEntry[] children)
        {

        }
    }
}
