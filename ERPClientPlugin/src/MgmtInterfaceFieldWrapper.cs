/*
 * Presents an interface field as a field wrapper. Most values are read straight from the wrapped
 * field. Every reference-related property returns null, and the archiving, translation and
 * dashboard flags return false, so ReferencedTable is always null for these fields. Read-only
 * state comes from the parent wrapper rather than from the field. SetTabColumn links a view column
 * or dialog field to the interface field and clears any table column link.
 */
using System.Collections.Generic;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class MgmtInterfaceFieldWrapper : MgmtFieldWrapperBase
    {
        private MgmtInterfaceField m_field;
        public MgmtInterfaceFieldWrapper(MgmtInterfaceField field, MgmtTableWrapperBase parent)
            : base(parent)
        {
            m_field = field;
        }

        /// <summary>
        /// With clone set, the field is copied through the ERP connection of the parent's cache.
        /// Otherwise the wrapped instance itself is returned, so any change to it shows up in this
        /// wrapper.
        /// </summary>
        public MgmtInterfaceField GetField(bool clone)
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
            get { return m_field.FieldName; }
        }

        public override string ReferenceName
        {
            get { return null; }
        }

        public override string ReferencedTableName
            => null;

        public override int Id
        {
            // The id is negated, so an interface field with id 7 reports -7. A positive interface
            // field id therefore never equals a positive table column id in field equality.
            get { return -1 * m_field.Id; }
        }

        public override int? ReferencedInterfaceId
        {
            get
            {
                return null;
            }
        }

        public override int? ReferencedTableId
        {
            get
            {
                return null;
            }
        }
       
        public override string ReferencedColumnName
        {
            get { return null;}
        }

        public override MgmtChangeState State
        {
            get { return m_field.State; }
        }

        public override Dictionary<string, string> Configuration
        {
            // A new dictionary is built on every read. It always has exactly one entry, "Ext",
            // holding the field's extended configuration.
            get { return new Dictionary<string, string>{{"Ext", m_field.ExtendedConfiguration}}; }
        }

        public override bool CanBeArchivable
        {
            get { return false; }
        }

        public override bool Archivable
        {
            get { return false; }
        }

        public override bool IsTranslateable
        {
            get { return false; }
        }

        public override bool IsDashboardColumn
        {
            get { return false; }
        }

        public override bool IsReadOnly
        {
            // The field's read-only state follows its parent interface.
            get { return Parent.IsReadOnly; }
        }

        public override string ReferencedColumnDisplayName
        {
            get { return null; }
        }

        public override string ReferencedTableDisplayName
        {
            get { return null; }
        }

        /// <summary>
        /// TableColumn is cleared so the view column points only at the interface field.
        /// </summary>
        protected override void SetTabColumn(MgmtViewColumn vCol)
        {
            vCol.InterfaceField = m_field;
            vCol.TableColumn = null;
        }

        /// <summary>
        /// Field is cleared so the dialog field points only at the interface field.
        /// </summary>
        public override void SetTabColumn(MgmtDialogField dField)
        {
            dField.InterfaceField = m_field;
            dField.Field = null;
        }
    }
}
