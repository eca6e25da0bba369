/*
 * Presents a table column as a field wrapper and passes most values through to the column. A
 * column can reference either a table or an interface. When it references an interface, the
 * referenced table name comes from the resolved interface wrapper instead of from the column.
 * Configuration entries become a new dictionary on every read, and the dashboard flag is read from
 * that dictionary. SetTabColumn links views and dialogs to the column and clears any interface
 * field link.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using Newtonsoft.Json.Linq;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class MgmtTableFieldWrapper : MgmtFieldWrapperBase
    {
        private MgmtTableColumn m_field;
        public MgmtTableFieldWrapper(MgmtTableColumn field, MgmtTableWrapperBase parent)
            : base(parent)
        {
            m_field = field;
        }

        /// <summary>
        /// With clone set, the column is copied through the ERP connection of the parent's cache.
        /// Otherwise the shared column instance is returned.
        /// </summary>
        public MgmtTableColumn GetField(bool clone)
        {
            if (clone)
                return m_field.Clone(Parent.ElementCache.Addon.ERPConnection);
            return m_field;
        }

        public override bool IsSystemField
        {
            get { return m_field.IsSystemField; }
        }
        
        public override ERPDataType Type
        {
            get { return m_field.Type; }
        }


        public override ERPStorageType StorageType
        {
            get { return m_field.StorageType; }
        }

        public override string DisplayName
        {
            get { return m_field.DisplayName; }
        }

        public override string Description
        {
            get { return m_field.Description; }
        }

        public override string ColumnName
        {
            get { return m_field.ColumnName; }
        }

        public override string ReferenceName
        {
            get { return m_field.ReferenceName; }
        }

        public override string ReferencedColumnName
        {
            get { return m_field.ReferencedColumnName; }
        }
        public override string ReferencedTableName
        {
            get
            {
                // For an interface reference, this yields "PLUGININTERFACE$" plus the interface
                // name, or null when the cache has no such interface. Otherwise it yields the
                // column's own stored referenced table name.
                return ReferencedInterfaceId.HasValue ? ReferencedTable?.TableName : m_field.ReferencedTableName;
            }
        }

        public override int Id
        {
            get { return m_field.Id; }
        }

        public override int? ReferencedTableId
        {
            get
            {
                return m_field.ReferencedTableId;
            }
        }

        public override int? ReferencedInterfaceId
        {
            get
            {
                return m_field.ReferencedInterfaceId;
            }
        }

        public override MgmtChangeState State
        {
            get { return m_field.State; }
        }

        public override bool CanBeArchivable
        {
            get
            {
                // Only a DMS document reference column that points at an interface cannot be
                // archived. Every other column can.
                if (m_field.Type == ERPDataType.DMSDocumentReference)
                    if (m_field.ReferencedInterfaceId.HasValue)
                        return false;
                return true;
            }
        }

        public override bool Archivable
        {
            get { return m_field.Archivable; }
        }

        public override bool IsTranslateable
        {
            get { return m_field.IsTranslateable; }
        }

        public override Dictionary<string, string> Configuration
        {
            // A null configuration produces an empty dictionary. Duplicate keys make ToDictionary
            // throw an ArgumentException.
            get { return (m_field.Configuration ?? Enumerable.Empty<MgmtTableColumnConfiguration>()).ToDictionary(a => a.Key, a => a.Value) ?? new Dictionary<string, string>(); }
        }

        public override bool IsDashboardColumn
        {
            // Configuration is rebuilt for each of the two reads. The result is true only when the
            // key exists and its value converts to true through ToBool.
            get { return Configuration.ContainsKey("IS_DASHBOARD_COLUMN") && Configuration["IS_DASHBOARD_COLUMN"].ToBool(); }
        }

        public override bool IsReadOnly
        {
            get { return m_field.IsReadOnly; }
        }

        public override string ReferencedColumnDisplayName
        {
            get { return m_field.ReferencedColumnDisplayName; }
        }

        public override string ReferencedTableDisplayName
        {
            get { return m_field.ReferencedTableDisplayName; }
        }

        /// <summary>
        /// The view column is linked to this column and any interface field link is removed.
        /// </summary>
        protected override void SetTabColumn(MgmtViewColumn vCol)
        {
            vCol.TableColumn = m_field;
            vCol.InterfaceField = null;
        }

        /// <summary>
        /// The dialog field is linked to this column and any interface field link is removed.
        /// </summary>
        public override void SetTabColumn(MgmtDialogField dField)
        {
            dField.InterfaceField = null;
            dField.Field = m_field;
        }
    }
}
