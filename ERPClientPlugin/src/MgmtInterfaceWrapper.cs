/*
 * Presents an interface as a table wrapper, so views, dialogs and reference columns can target it
 * the same way as a table. Its fields are interface fields wrapped as MgmtInterfaceFieldWrapper
 * objects with this wrapper as their parent. Mappings, scan profiles, import and export
 * configurations and post operations are always empty. Dialogs and previews are fetched through
 * the element cache and its ERP connection using the interface id. The Set methods write the
 * interface id and clear table links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class MgmtInterfaceWrapper : MgmtTableWrapperBase
    {
        private MgmtInterface m_interface;
        private string m_uniqueId;
        public MgmtInterfaceWrapper(MgmtInterface iface, MgmtCache elementCache)
            : base(elementCache)
        {
            m_interface = iface;
            // m_interface must already be assigned here, because ApplicationId reads from it. For
            // example, application 3 and interface 42 give "IFACE$00030042".
            m_uniqueId = "IFACE$" + ApplicationId.ToString("D4") + m_interface.Id.ToString("D4");
        }

        protected override IEnumerable<MgmtFieldWrapperBase> GetFields()
        {
            // The Select runs lazily, so every enumeration of Fields builds new field wrappers.
            return m_interface.Fields.Select(f => new MgmtInterfaceFieldWrapper(f, this));
        }

        public override string DisplayName
        {
            get { return m_interface.DisplayName; }
        }

        public override bool IsReadOnly
        {
            get { return m_interface.IsReadOnly; }
        }

        public override string TableName
        {
            // The prefix keeps the interface name apart from real table names.
            get { return "PLUGININTERFACE$" + m_interface.Name; }
        }

        public override bool IsDashboardTable
        {
            get { return false; }
        }

        public override IEnumerable<MgmtInterfaceMapping> InterfaceMapping
        {
            get { return Array.Empty<MgmtInterfaceMapping>(); }
        }

        public override int? ImportDataRef
        {
            get { return null; }
        }

        public override int ApplicationId
        {
            get { return m_interface.ApplicationId; }
        }

        public override IEnumerable<MgmtDialog> Dialogs
        {
            // Dialogs for an interface are looked up with the same cache method as for tables,
            // passing the interface id.
            get { return ElementCache.GetTableDialogs(m_interface.Id); }
        }

        public override IEnumerable<MgmtScanProfile> ScanProfiles
        {
            get { return Array.Empty<MgmtScanProfile>(); }
        }

        public override IEnumerable<MgmtImportConfiguration> ImportConfigurations
        {
            get { return Array.Empty<MgmtImportConfiguration>(); }
        }

        public override IEnumerable<MgmtExportConfiguration> ExportConfigurations 
        {
            get { return Array.Empty<MgmtExportConfiguration>(); }
        }

        public override MgmtScriptAction[] PostOperations
        {
            get { return Array.Empty<MgmtScriptAction>(); }
        }

        public override string UniqueId
        {
            get { return m_uniqueId; }
        }

        public override void SetTable(MgmtView view)
        {
            view.InterfaceId = m_interface.Id;
            view.TableId = null;
        }

        /// <summary>
        /// The interface object is assigned along with its id, and both the table id and the table
        /// object are cleared.
        /// </summary>
        public override void SetTable(MgmtDialog dialog)
        {
            dialog.InterfaceId = m_interface.Id;
            dialog.Interface = m_interface;
            dialog.TableId = null;
            dialog.Table = null;
        }

        /// <summary>
        /// Makes the column reference this interface and drops any table reference.
        /// </summary>
        public override void SetRefTable(MgmtTableColumn column)
        {
            column.ReferencedInterfaceId = m_interface.Id;
            column.ReferencedTableId = null;
        }

        /// <summary>
        /// The copy keeps the same application and interface id, so its UniqueId matches and it
        /// compares equal to this wrapper.
        /// </summary>
        public override MgmtTableWrapperBase Clone()
        {
            return new MgmtInterfaceWrapper(m_interface.Clone(ElementCache.Addon.ERPConnection), ElementCache);
        }

        /// <summary>
        /// The preview request passes the interface id to the same connection call used for tables.
        /// </summary>
        public override MgmtViewPreview GetPreview(IEnumerable<MgmtViewColumn> columns, string extFilter, bool oData)
        {
            return ElementCache.Addon.ERPConnection.GetViewPreview(m_interface.Id, columns.ToArray(), extFilter, oData);
        }
    }
}
