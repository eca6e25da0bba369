/*
 * Presents an ERP table as a table wrapper. Its values are read from the table, and its columns
 * are wrapped as table field wrappers. The unique id, made from "TABLE$" and the padded
 * application and table ids, drives equality and hashing in the base class. The dashboard flag is
 * parsed from the table's extended configuration JSON. Dialogs and previews are fetched through
 * the element cache and its ERP connection using the table id. The Set methods write the table id
 * and clear any interface link.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class MgmtTableWrapper : MgmtTableWrapperBase
    {
        private MgmtTable m_table;
        private string m_uniqueId;
        public MgmtTableWrapper(MgmtTable table, MgmtCache elementCache)
            : base(elementCache)
        {
            m_table = table;
            // m_table must be assigned first, because ApplicationId reads from it. For example,
            // application 1 and table 12 give "TABLE$00010012".
            m_uniqueId = m_uniqueId = "TABLE$" + ApplicationId.ToString("D4") + m_table.Id.ToString("D4");
        }
        protected override IEnumerable<MgmtFieldWrapperBase> GetFields()
        {
            // The Select runs lazily, so every enumeration of Fields builds new column wrappers.
            return m_table.TableColumns.Select(tc => new MgmtTableFieldWrapper(tc, this));
        }
        public override string DisplayName
        {
            get { return m_table.DisplayName; }
        }

        public override bool IsReadOnly
        {
            get { return m_table.IsReadOnly; }
        }

        public override string TableName
        {
            get { return m_table.TableName; }
        }

        public override bool IsDashboardTable
        {
            get
            {
                // The JSON is parsed again on every read. A missing configuration or a missing
                // token gives false.
                var extConfig = m_table.ExtendedConfiguration;
                var token = extConfig == null ? null : Helper.ToJObject(extConfig)?.SelectToken("GroupedDashboardTable");
                var value = token as JValue;
                // Only a JSON boolean counts. {"GroupedDashboardTable":true} gives true, while
                // {"GroupedDashboardTable":"true"} or a number gives false.
                if (value != null && value.Type == JTokenType.Boolean)
                    return value.Value?.Equals(true) ?? false;
                return false;
            }
        }

        public override int? ImportDataRef
        {
            get { return m_table.ImportDataRef; }
        }

        public override int ApplicationId
        {
            get { return m_table.ApplicationId; }
        }

        public override IEnumerable<MgmtInterfaceMapping> InterfaceMapping
        {
            get { return m_table.InterfaceMapping; }
        }

        public override IEnumerable<MgmtDialog> Dialogs
        {
            get { return ElementCache.GetTableDialogs(m_table.Id); }
        }

        public override IEnumerable<MgmtScanProfile> ScanProfiles
        {
            get { return m_table.ScanProfiles; }
        }

        public override IEnumerable<MgmtImportConfiguration> ImportConfigurations
        {
            get { return m_table.ImportConfigurations; }
        }

        public override MgmtScriptAction[] PostOperations
        {
            get { return m_table.PostOperations; }
        }

        public override IEnumerable<MgmtExportConfiguration> ExportConfigurations 
        {
            get { return m_table.ExportConfigurations; }
        }

        public override string UniqueId
        {
            get { return m_uniqueId; }
        }

        /// <summary>
        /// Exposes the raw table id, which the base class does not offer.
        /// </summary>
        public int TableId
        {
            get { return m_table.Id; }
        }

        public override void SetTable(MgmtView view)
        {
            view.TableId = m_table.Id;
            view.InterfaceId = null;
        }

        /// <summary>
        /// Makes the column reference this table and drops any interface reference.
        /// </summary>
        public override void SetRefTable(MgmtTableColumn column)
        {
            column.ReferencedTableId = m_table.Id;
            column.ReferencedInterfaceId = null;
        }

        /// <summary>
        /// Both the table id and the table object are set, and both interface links are cleared.
        /// </summary>
        public override void SetTable(MgmtDialog dialog)
        {
            dialog.TableId = m_table.Id;
            dialog.Table = m_table;
            dialog.InterfaceId = null;
            dialog.Interface = null;
        }

        public override MgmtViewPreview GetPreview(IEnumerable<MgmtViewColumn> columns, string extFilter, bool oData)
        {
            return ElementCache.Addon.ERPConnection.GetViewPreview(m_table.Id, columns.ToArray(), extFilter, oData);
        }

        /// <summary>
        /// The copy keeps the same ids, so its UniqueId matches and it compares equal to this
        /// wrapper.
        /// </summary>
        public override MgmtTableWrapperBase Clone()
        {
            return new MgmtTableWrapper(m_table.Clone(ElementCache.Addon.ERPConnection), ElementCache);
        }
    }
}
