using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Implementiert ein '<see cref="RecursiveExportJob"/>' für den Export von Metafeldern (DFOXX_FIELD).
    /// </summary>
    internal class RecursiveFieldExport : RecursiveExportJob
    {
        /// <summary>
        /// Serveradministrationsexportklasse.
        /// </summary>
        RepositoryExport m_export;
        /// <summary>
        /// Fortschrittsaggregat
        /// </summary>
        private IProgressStatus m_progress;

        /// <summary>
        /// Übergeordnete Feldgruppen für das Anlegen auf dem Server.
        /// </summary>
        private Stack<string> m_parent = new Stack<string>();

        /// <summary>
        /// Implementiert ein '<see cref="RecursiveExportJob"/>' für den Export von Metafeldern (DFOXX_FIELD).
        /// </summary>
        /// <param name="progress">Implementiert Fortschrittsaggregat mit Statustext.</param>
        /// <param name="export">Export via AdminServer.</param>
        /// <param name="rootId">Id der Zielfeldgruppe.</param>
        /// <param name="root">Wurzel im Exportbaum.</param>
        public RecursiveFieldExport(IProgressStatus progress, RepositoryExport export, string rootId, FileSystemEntry root)
            : base(progress, export.Connection, root, FileSystemEntryType.FieldGroup | FileSystemEntryType.Field | FileSystemEntryType.DeletedField)
        {
            // Stack state starts at the target group id, so the root container itself creates no
            // group.
            this.m_progress = progress;
            this.m_export = export;
            this.m_parent.Push(rootId);
            // Metadata for all fields is loaded once up front; IterateChild looks fields up by id.
            // A null Entries here throws.
            FileSystemEntry[] entries = m_export.Connection.GetChildEntries(null, FileSystemEntryType.Field | FileSystemEntryType.DeletedField).Entries;
            this.Fields = m_export.Connection.GetFieldData(
                entries.Select(fse => fse.Id).ToArray()
                ).ToDictionary(mf => mf.Id);
        }
        /// <summary>
        /// Enthält per ToDictionary erstellte Informationen über zulässige Metafelder.
        /// </summary>
        private Dictionary<string, MetaField> Fields { get; set; }

        /// <summary>
        /// Legt für jede Feldgruppe unterhalb der Wurzel eine Feldgruppe auf dem Server an.
        /// </summary>
        /// <param name="parent">Feldgruppe.</param>
        public override bool EnterContainer(FileSystemEntry parent)
        {
            if (m_progress.Cancel)
                throw new OperationCanceledException();
            // The root entry maps onto rootId; only groups below it are created, each with the
            // "[Export]" prefix.
            if (parent != this.Parent)
            {
                string id = m_export.PAC.CreateFieldGroup(m_parent.Peek(), tr._("[Export]") + " " + parent.Name);
                m_parent.Push(id);
            }
            return true;
        }
        /// <summary>
        /// Verlässt die aktuelle Feldgruppe.
        /// </summary>
        /// <param name="entry">Knoten.</param>
        public override void LeaveContainer(FileSystemEntry entry)
        {
            // Pops on every container, root included; this only balances because EnterContainer
            // never returns false here.
            m_parent.Pop();
            base.LeaveContainer(entry);
        }
        /// <summary>
        /// Legt ein Feld auf dem Server an; gelöschte Felder werden angelegt und anschließend entfernt.
        /// </summary>
        /// <param name="entry">Knoten.</param>
        public override void IterateChild(FileSystemEntry entry)
        {
            if (m_progress.Cancel)
                throw new OperationCanceledException();
            // A field listed in the tree but missing from the metadata aborts the whole export.
            if (!this.Fields.ContainsKey(entry.Id))
                throw new Exception(tr._("Feldmetadaten '{0}' nicht gefunden.", entry.Name));
            MetaField field = Fields[entry.Id];

            string exportId;
            // Parentheses become brackets in the name, for example "Amount (net)" becomes "Amount
            // [net]".
            var name = entry.Name.Replace('(', '[').Replace(')', ']');
            if ((entry.Type & FileSystemEntryType.DeletedField) != 0)
            {
                // A deleted field is still created and then removed, so FieldMap holds an id for
                // values that refer to it.
                exportId = m_export.PAC.CreateField(m_parent.Peek(), tr._("[Export][Gelöscht]") + " " + name, field.Type, field.Config);
                m_export.PAC.RemoveField(exportId);
                m_export.FieldMap[entry.Id] = exportId;
            }
            else
            {
                exportId = m_export.PAC.CreateField(m_parent.Peek(), tr._("[Export]") + " " + name, field.Type, field.Config);
                m_export.FieldMap[entry.Id] = exportId;
            }
        }
    }
}
