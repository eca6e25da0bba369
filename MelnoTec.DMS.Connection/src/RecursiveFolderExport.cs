/*
 * Copies a source folder tree to the server through the PAC interface, driven by the recursive
 * walk of the base job: for each folder EnterContainer creates the target folder,
 * ContainerChildren loads folder details for all subfolders in one call, subfolders are walked,
 * IterateChild queues files and links on the export's lists, and LeaveContainer unwinds. The stack
 * of target parent ids, the display path and the folder cache are shared across these calls. Every
 * push in EnterContainer must be matched by a pop in LeaveContainer. The base job calls
 * LeaveContainer only for folders whose EnterContainer returned true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Implementiert ein '<see cref="RecursiveExportJob"/>' für den Export von Verzeichnisstrukturen (DFOXX_NAME/DFOXX_SIGN).
    /// </summary>
    internal class RecursiveFolderExport : RecursiveExportJob
    {
        /// <summary>
        /// Serververwaltungsklasse.
        /// </summary>
        RepositoryExport m_export;
        /// <summary>
        /// Fortschrittsaggregat
        /// </summary>
        private IProgressStatus m_progress;

        /// <summary>
        /// Übergeordnete Verzeichnisse für das Anlegen auf dem Server.
        /// </summary>
        private Stack<string> m_parent = new Stack<string>();
        /// <summary>
        /// Verzeichnispfad aktuell.
        /// </summary>
        private List<string> m_pathStr = new List<string>();
        /// <summary>
        /// Zwischengespeicherte Verzeichnisinformationen je übergeordnetem Verzeichnis.
        /// </summary>
        private Dictionary<string, FolderInfo[]> m_folderCache = new Dictionary<string, FolderInfo[]>();
        /// <summary>
        /// Implementiert ein '<see cref="RecursiveExportJob"/>' für den Export von Verzeichnisstrukturen (DFOXX_NAME/DFOXX_SIGN).
        /// </summary>
        /// <param name="progress">Implementiert Fortschrittsaggregat mit Statustext.</param>
        /// <param name="export">RepositoryExport.</param>
        /// <param name="root">Wurzel im Exportbaum.</param>
        public RecursiveFolderExport(IProgressStatus progress, RepositoryExport export, FileSystemEntry root)
            : base(progress, export.Connection, root, FileSystemEntryType.Folder | FileSystemEntryType.File | FileSystemEntryType.FileLink | FileSystemEntryType.FolderLink | FileSystemEntryType.Subfile)
        {
            this.m_progress = progress;
            this.m_export = export;
            // The walk's root never pushes its own id in EnterContainer, but its LeaveContainer
            // still pops; this initial entry is what that pop removes.
            this.m_parent.Push("00000000-0000-4000-a000-000000000000"); /* Stammverzeichnis */
        }

        /// <summary>
        /// Legt das Verzeichnis mit seinen Feldern auf dem Server an bzw. aktualisiert das Stammverzeichnis.
        /// </summary>
        /// <param name="parent">Verzeichnis.</param>
        public override bool EnterContainer(FileSystemEntry parent)
        {
            if (m_progress.Cancel)
                throw new OperationCanceledException();
            // The root folder path is requested once, from the name of the first folder entered,
            // which is the walk's root.
            if (string.IsNullOrEmpty(m_export.RootFolderPath))
                m_export.GetRootFolderPath(parent.Name);
            if (parent != this.Parent)
                m_pathStr.Add(parent.Name);
            else
                m_pathStr.Add("\\");
           
            // Counted before the name check, so folders skipped for an invalid name are counted
            // too.
            m_export.IncrementFolderCount();

            if (!UtilityFunctions.ValidFileSystemName(parent.Name))
            {
                m_export.AddMessage(tr._("Überspringe Verzeichnis mit ungültigen Namen '{0}'.", parent.Name));
                // A skipped folder gets no LeaveContainer call, so its path segment has to be
                // removed here.
                m_pathStr.RemoveAt(m_pathStr.Count - 1);
                return false;
            }
            // The root's "\\" segment makes the status path begin with a backslash, e.g.
            // ["\\","A","B"] joins to "\\\\A\\B" before truncation to 80 characters.
            string appPath = UtilityFunctions.TruncatePath(string.Join("\\", this.m_pathStr), 80);
            m_progress.Status(-1, appPath);
            /* Wurzelverzeichnis oder manuelle Auswahl von Verzeichnis? */
            FolderInfo folderInfo;
            // The cache is filled by the containing folder's ContainerChildren under that folder's
            // id, which is found here through the entry's Parent. The root, or a folder missing
            // from the cache, falls back to a single GetFolder call.
            if (!string.IsNullOrEmpty(parent.Parent) && m_folderCache.ContainsKey(parent.Parent)
                && m_folderCache[parent.Parent].Any(c => c.Id == parent.Id))
                folderInfo = m_folderCache[parent.Parent].First(c => c.Id == parent.Id);
            else
                folderInfo = m_export.Connection.GetFolder(parent.Id);
            List<PacFolderField> folderFields;
            // If no folder info is found, only the fixed root id continues, with no inherited
            // fields. Any other folder is skipped and its path segment is undone.
            if (folderInfo == null)
            {
                if (parent.Id == "00000000-0000-4000-a000-000000000000")
                    folderFields = new List<PacFolderField>();
                else
                {
                    m_pathStr.RemoveAt(m_pathStr.Count - 1);
                    return false;
                }
            }
            else
                folderFields = folderInfo.Fields.Where(ff => m_export.FieldMap.ContainsKey(ff.FieldId)).Select(ff => new PacFolderField { FieldId = m_export.FieldMap[ff.FieldId], Flags = ff.Flags.ToPACType() }).ToList();

            // Each of these fixed source ids must already have an entry in FieldMap, so the field
            // export has to run before this job.
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000002"], Flags = PacFieldFlags.None }); // DFOXX_SIGN
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000018"], Flags = PacFieldFlags.None }); // DFOXX_LINK
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000001"], Flags = PacFieldFlags.None }); // DFOXX_NAME
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000004"], Flags = PacFieldFlags.None }); // DFOXX_TEMPLATE_CLASS
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000014"], Flags = PacFieldFlags.None }); // DFOXX_CHANGED
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000003"], Flags = PacFieldFlags.None }); // DFOXX_TYPE
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000006"], Flags = PacFieldFlags.None }); // DFOXX_OWNER
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000005"], Flags = PacFieldFlags.None }); // DFOXX_GROUP
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000015"], Flags = PacFieldFlags.None }); // DFOXX_DELETED
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000011"], Flags = PacFieldFlags.None }); // DFOXX_SCANNED
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000008"], Flags = PacFieldFlags.SystemReadOnly }); // DFOXX_RIGHTS
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000007"], Flags = PacFieldFlags.SystemReadOnly }); // DFOXX_DATE
            folderFields.Add(new PacFolderField { FieldId = m_export.FieldMap["00000000-0000-4000-a000-100000000016"], Flags = PacFieldFlags.None }); // DFOXX_TEMPLATE_ID

            // The walk's root is not created: its source id maps to the fixed target root, which
            // is modified in place with the collected fields. Every other folder is created under
            // the current top of the stack, and its new id is pushed so that its children are
            // created beneath it.
            if (parent != this.Parent)
            {
                string id = m_export.PAC.CreateFolder(m_parent.Peek(), parent.Name, folderFields.ToArray(), new PacStringKeyValue[0]);
                m_export.FolderMap[parent.Id] = id;
                m_parent.Push(id);
            }
            else
            {
                m_export.FolderMap[parent.Id] = "00000000-0000-4000-a000-000000000000";
                m_export.PAC.ModifyFolder("00000000-0000-4000-a000-000000000000", "", folderFields.ToArray(), new PacStringKeyValue[0]);
            }
            return true;
        }
        /// <summary>
        /// Verlässt das aktuelle Verzeichnis und verwirft dessen zwischengespeicherte Daten.
        /// </summary>
        /// <param name="entry">Knoten.</param>
        public override void LeaveContainer(FileSystemEntry entry)
        {
            // This pops the id pushed in EnterContainer, or the constructor's initial entry for
            // the root.
            m_parent.Pop();
            m_pathStr.RemoveAt(m_pathStr.Count - 1);
            // This folder's cached entries describe its children, which have all been processed by
            // now.
            m_folderCache.Remove(entry.Id);
            base.LeaveContainer(entry);
        }
        /// <summary>
        /// Nimmt eine Datei bzw. Verknüpfung in die Exportlisten auf.
        /// </summary>
        /// <param name="entry">Knoten.</param>
        public override void IterateChild(FileSystemEntry entry)
        {
            if (m_progress.Cancel)
                throw new OperationCanceledException();
            // Entries with invalid names are reported and dropped, so they appear in no export
            // list.
            if (!UtilityFunctions.ValidFileSystemName(entry.Name))
            {
                m_export.AddMessage(tr._("Überspringe Datei mit ungültigen Namen '{0}'.", entry.Name));
                return;
            }
            // Links are only recorded together with their target parent id. They are not processed
            // here.
            if (entry.Type == FileSystemEntryType.FileLink || entry.Type == FileSystemEntryType.FolderLink)
            { 
                m_export.LinkList.Add(new Tuple<string,FileSystemEntry>(m_parent.Peek(), entry));
            }
            else if (this.Connection.Configuration.HasPermission(DMSConnection.NO_SUBFILES) || entry.NumContainers == 0)
                m_export.FileList.Add(new ExportBase.ExportFile(m_parent.Peek(), entry));
            else
            {
                EntriesResult subs = m_export.Connection.GetChildEntries(entry.Id, FileSystemEntryType.Subfile);
                // A failed, denied or empty subfile query falls back to exporting the file on its
                // own.
                if (subs == null || subs.PermissionDenied || subs.Entries == null)
                    m_export.FileList.Add(new ExportBase.ExportFile(m_parent.Peek(), entry));
                else
                    m_export.FileList.Add(new ExportBase.ExportFile(m_parent.Peek(), entry, subs.Entries));
            }
        }
        /// <summary>
        /// Gibt den Hinweis auf eine unzureichende Berechtigung für den vorgesehenen Job aus.
        /// </summary>
        /// <param name="entry">Knoten.</param>
        public override void PermissionDenied(FileSystemEntry entry)
        {
            // The current folder is already on the path list when the denial is reported, so it is
            // included. The root's "\\" placeholder is skipped, e.g. ["\\","A","B"] gives
            // RootFolderPath combined with A and B.
            string path = m_export.RootFolderPath;
            foreach (var p in m_pathStr)
                if (string.Compare("\\", p) != 0)
                    path = System.IO.Path.Combine(path, p);
            m_export.AddError(path, ExportReportError.ErrorType.PermissionDenied, tr._("Der Zugriff auf das Verzeichnis '{0}' wurde verweigert!", path));
        }
        /// <summary>
        /// Lädt die Verzeichnisinformationen aller untergeordneten Verzeichnisse in einem Aufruf in den Zwischenspeicher.
        /// </summary>
        /// <param name="parent">Der übergeordnete Knoten.</param>
        /// <param name="children">Die untergeordneten Knoten.</param>
        public override void ContainerChildren(FileSystemEntry parent, FileSystemEntry[] children)
        {
            // If no child is a folder, the server call is skipped and no cache entry is made.
            // EnterContainer then falls back to GetFolder for each child.
            if (children.All(c => (c.Type & FileSystemEntryType.Folder) == 0))
                return;
            // A single GetFolders call covers all folder children. It is stored under the parent's
            // id, which is the key each child's EnterContainer uses, and LeaveContainer of that
            // parent removes it.
            FolderInfo[] cache = m_export.Connection.GetFolders(children.Where(c => (c.Type & FileSystemEntryType.Folder) != 0).Select(c => c.Id).ToArray());
            m_folderCache[parent.Id] = cache;
        }
    }
}
