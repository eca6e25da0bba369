using System;
using System.Linq;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Implementiert den '<see cref="RecursiveJob{U}"/>' für den Zugriff auf das Dateisystem (DFOXX_SIGN / DFOXX_NAME)
    /// </summary>
    internal class RecursiveFileSystemJob : RecursiveJob<FileSystemEntry>
    {
        /// <summary>
        /// Verbindungsschnittstelle zum Repository.
        /// </summary>
        private DMSConnection m_connection;
        /// <summary>
        /// Art der abzufragenden Knoten.
        /// </summary>
        private FileSystemEntryType m_types;

        /// <summary>
        /// Implementiert den '<see cref="RecursiveJob{U}"/>' für den Zugriff auf das Dateisystem (DFOXX_SIGN / DFOXX_NAME)
        /// </summary>
        /// <param name="connection">Verbindungsinstanz zu unterliegendem Repository.</param>
        /// <param name="types">Art der abzufragenden Knoten.</param>
        public RecursiveFileSystemJob(DMSConnection connection, FileSystemEntryType types)
        {
            // Types are passed through unchanged; unlike RecursiveExportJob, no permission
            // filtering takes place.
            this.m_connection = connection;
            this.m_types = types;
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
        protected override bool IterateContainer(FileSystemEntry parent)
        {
            // Cancellation here returns false, with no exception, and the false propagates up
            // through every level.
            if (Job.Cancel)
                return false;
            if (!EnterContainer(parent))
                return true;
            Path.Add(parent);
            try
            {
                EntriesResult children = m_connection.GetChildEntries(parent.Id, m_types);
                // Denied access is not examined separately; it only counts when Entries is null.
                if (children == null || children.Entries == null)
                    return true;
                this.ContainerChildren(children.Entries);
                // Children are processed in server order, with no sorting.
                foreach (FileSystemEntry container in children.Entries.Where(e => (e.Type & FileSystemEntryType.ContainerMask) != 0))
                {
                    if (Job.Cancel)
                        return false;
                    if (!IterateContainer(container))
                        return false;
                }
                // Children
                foreach (FileSystemEntry child in children.Entries.Where(e => (e.Type & FileSystemEntryType.ChildMask) != 0))
                {
                    if (Job.Cancel)
                        return false;
                    IterateChild(child);
                }
                return true;
            }
            finally
            {
                Path.RemoveAt(Path.Count - 1);
                LeaveContainer(parent);
            }
        }
        /// <summary>
        /// Wird beim Betreten eines Containers aufgerufen.
        /// </summary>
        /// <returns>'false' wenn der Container übersprungen werden soll.</returns>
        public override bool EnterContainer(FileSystemEntry parent)
        {
            return true;
        }
    }
}
