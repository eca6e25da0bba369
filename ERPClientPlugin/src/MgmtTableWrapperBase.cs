/*
 * Common base that lets tables, interfaces and the placeholder for a new interface be handled
 * through one set of members. It holds the element cache that its field wrappers use to resolve
 * references and to reach the ERP connection. The field sequence returned by GetFields is stored
 * on first access. Equality and hash codes depend only on UniqueId, so a clone equals the wrapper
 * it came from.
 */
using System.Collections.Generic;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal abstract class MgmtTableWrapperBase
    {
        /// <summary>
        /// This stores the sequence object, not a list. With the lazy Select used by the
        /// subclasses, every enumeration still creates new field wrappers.
        /// </summary>
        private IEnumerable<MgmtFieldWrapperBase> m_fields;
        protected abstract IEnumerable<MgmtFieldWrapperBase> GetFields();

        public abstract string DisplayName { get; }
        public abstract string TableName { get; }
        public abstract bool IsDashboardTable { get; }
        public abstract bool IsReadOnly { get; }
        public abstract int ApplicationId { get; }
        public abstract IEnumerable<MgmtInterfaceMapping> InterfaceMapping { get; }
        public abstract string UniqueId { get; }

        
        public abstract int? ImportDataRef { get; }
        public abstract IEnumerable<MgmtDialog> Dialogs { get; }
        public abstract IEnumerable<MgmtScanProfile> ScanProfiles { get; }
        public abstract IEnumerable<MgmtImportConfiguration> ImportConfigurations { get; }
        public abstract IEnumerable<MgmtExportConfiguration> ExportConfigurations { get; }
        public abstract MgmtViewPreview GetPreview(IEnumerable<MgmtViewColumn> columns, string extFilter, bool oData);
        /// <summary>
        /// Each of these Set methods points the given column, view or dialog at this wrapper's
        /// target and clears the link to the other kind of target.
        /// </summary>
        public abstract void SetRefTable(MgmtTableColumn column);
        public abstract void SetTable(MgmtView view);
        public abstract void SetTable(MgmtDialog dialog);
        public abstract MgmtScriptAction[] PostOperations {get;}
        public abstract MgmtTableWrapperBase Clone();

        public MgmtTableWrapperBase(MgmtCache elementCache)
        {
            this.ElementCache = elementCache;
        }

        public MgmtCache ElementCache { get; private set; }

        public IEnumerable<MgmtFieldWrapperBase> Fields
        {
            get
            {
                if (m_fields == null)
                    m_fields = GetFields();
                return m_fields;
            }
        }

        /// <summary>
        /// A null or non-wrapper argument gives false. Subclasses use different id prefixes
        /// ("TABLE$", "IFACE$", "NEWIFACE$"), so a table and an interface with the same numbers
        /// stay unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is MgmtTableWrapperBase))
                return false;
            return this.UniqueId == (obj as MgmtTableWrapperBase).UniqueId;
        }

        /// <summary>
        /// The shown subclasses always return a non-null UniqueId, so this call has a string to
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            return this.UniqueId.GetHashCode();
        }
    }
}
