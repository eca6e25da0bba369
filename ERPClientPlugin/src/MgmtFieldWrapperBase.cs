/*
 * Defines the common shape for fields that can come from either a table column or an interface
 * field, so views and dialogs can treat both the same way. Each field wrapper belongs to a parent
 * table wrapper. The parent's element cache is used to find the table or interface that a field
 * references, and the result is cached in the field. Equality and hashing use the field's Id, its
 * column name and the parent's unique id. ToViewColumn fills a view column with default values and
 * then lets the subclass link the underlying field through SetTabColumn.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal abstract class MgmtFieldWrapperBase
    {
        /// <summary>
        /// Cache for ReferencedTable. If the lookup finds nothing, the field stays null, so the
        /// next read tries the lookup again.
        /// </summary>
        private MgmtTableWrapperBase m_refTable;

        public abstract bool IsSystemField { get; }
        public abstract ERPDataType Type { get; }
        public abstract ERPStorageType StorageType { get; }
        public abstract string DisplayName { get; }
        public abstract string Description { get; }
        public abstract string ColumnName { get; }
        public abstract string ReferencedColumnName { get; }
        public abstract string ReferenceName { get; }
        public abstract int Id { get; }
        public abstract int? ReferencedTableId { get; }
        public abstract int? ReferencedInterfaceId { get; }
        public abstract MgmtChangeState State { get; }
        public abstract bool CanBeArchivable { get; }
        public abstract bool Archivable { get; }
        public abstract bool IsTranslateable { get; }
        public abstract bool IsReadOnly { get; }
        public abstract bool IsDashboardColumn { get; }
        public abstract string ReferencedTableDisplayName { get; }
        public abstract string ReferencedColumnDisplayName { get; }
        public abstract Dictionary<string, string> Configuration { get; }
        public abstract string ReferencedTableName { get; }
        protected abstract void SetTabColumn(MgmtViewColumn vCol);
        public abstract void SetTabColumn(MgmtDialogField dField);

        
        public MgmtFieldWrapperBase(MgmtTableWrapperBase parent)
        {
            Parent = parent;
        }

        public MgmtTableWrapperBase Parent { get; private set; }

        /// <summary>
        /// A referenced table id takes precedence over a referenced interface id. The method
        /// returns null when the cache has no match or neither id is set, and it builds a new
        /// wrapper on every call.
        /// </summary>
        private MgmtTableWrapperBase GetReferenceWrapper()
        {
            if (ReferencedTableId.HasValue)
            {
                var table = Parent.ElementCache.GetTables(ReferencedTableId.Value).FirstOrDefault();
                if (table == null) return null;
                return new MgmtTableWrapper(table, Parent.ElementCache);
            }
            else if (ReferencedInterfaceId.HasValue)
            {
                var iFace = Parent.ElementCache.GetInterfaces(ReferencedInterfaceId.Value).FirstOrDefault();
                if (iFace == null) return null;
                return new MgmtInterfaceWrapper(iFace, Parent.ElementCache);
            }
            return null;
        }

        /// <summary>
        /// The wrapper is resolved on the first read and reused after that. A field with neither
        /// reference id gets null without touching the cache.
        /// </summary>
        public MgmtTableWrapperBase ReferencedTable {
            get {
                if (ReferencedTableId.HasValue || ReferencedInterfaceId.HasValue)
                {
                    if (m_refTable == null)
                        m_refTable = GetReferenceWrapper();
                    return m_refTable;
                }
                return null;
            }
        }

        /// <summary>
        /// The first check is a reference check. Two distinct wrappers for the same column are
        /// equal when their Id and column name match and their parents have the same UniqueId.
        /// </summary>
        public bool Equals(MgmtFieldWrapperBase rhs)
        {
            if (this == rhs)
                return true;
            if (rhs == null)
                return false;
            return rhs.Id == this.Id && rhs.ColumnName == this.ColumnName && rhs.Parent.Equals(Parent);
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            if (!(obj is MgmtFieldWrapperBase))
                return false;
            var rhs = obj as MgmtFieldWrapperBase;
            return rhs.Id == Id && rhs.ColumnName == ColumnName && rhs.Parent.Equals(Parent);
        }

        /// <summary>
        /// The hash leaves out Id, but it stays consistent with Equals because equal fields share a
        /// column name and a parent UniqueId. For example, parent "TABLE$00010012" with column
        /// "NAME" hashes the string "TABLE$00010012$NAME".
        /// </summary>
        public override int GetHashCode()
        {
            return (Parent.UniqueId + "$" + ColumnName).GetHashCode();
        }

        /// <summary>
        /// Calling ToViewColumn() on column "NAME" gives the field's display name, TableColumnNames
        /// ["NAME"], width 120 and SortOrder.None. An empty displayName or an empty columnPath
        /// array also falls back to these defaults.
        /// </summary>
        public MgmtViewColumn ToViewColumn(string displayName = null, string[] columnPath = null, double? width = null, SortOrder sortOrder = SortOrder.None)
        {
            var col = new MgmtViewColumn();

            if (!string.IsNullOrEmpty(displayName))
                col.DisplayName = displayName;
            else
                col.DisplayName = this.DisplayName;

            if (columnPath != null && columnPath.Any())
                col.TableColumnNames = columnPath;
            else
                col.TableColumnNames = new[] { ColumnName };


            if (width.HasValue)
                col.Width = width.Value;
            else
                col.Width = 120;
            col.SortOrder = sortOrder;

            // This runs last so the subclass can attach its table column or interface field to the
            // finished column.
            SetTabColumn(col);
            return col;
        }
    }
}
