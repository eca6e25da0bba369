/*
 * Stands in for an interface that has no stored record. It has no fields, dialogs, configurations
 * or preview, and it uses a fixed display name and a fixed unique id. When it is assigned to a
 * view, dialog or reference column, it writes ERPConnection.CreateNewInterfaceId as the interface
 * id and clears the table id. Clone returns a new instance on the same cache.
 */
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// This is a dummy class to make interface dialogs generateable
    /// </summary>
    internal class MgmtNewInterfaceWrapper
        : MgmtTableWrapperBase
    {
        public MgmtNewInterfaceWrapper(MgmtCache elementCache)
            : base(elementCache)
        {

        }

        public override int ApplicationId => 0;
        public override IEnumerable<MgmtDialog> Dialogs => Array.Empty<MgmtDialog>();
        /// <summary>
        /// This fixed label is shown in place of a name taken from data.
        /// </summary>
        public override string DisplayName => "[NEU] Tabelle";
        public override IEnumerable<MgmtExportConfiguration> ExportConfigurations => Array.Empty<MgmtExportConfiguration>();
        public override IEnumerable<MgmtImportConfiguration> ImportConfigurations => Array.Empty<MgmtImportConfiguration>();
        /// <summary>
        /// ImportDataRef is 0 here, while MgmtInterfaceWrapper reports null.
        /// </summary>
        public override int? ImportDataRef => 0;
        public override IEnumerable<MgmtInterfaceMapping> InterfaceMapping => Array.Empty<MgmtInterfaceMapping>();
        public override bool IsDashboardTable => false;
        public override bool IsReadOnly => false;
        public override MgmtScriptAction[] PostOperations => Array.Empty<MgmtScriptAction>();
        public override IEnumerable<MgmtScanProfile> ScanProfiles => Array.Empty<MgmtScanProfile>();
        public override string TableName => null;
        public override MgmtViewPreview GetPreview(IEnumerable<MgmtViewColumn> columns, string extFilter, bool oData) => null;
        /// <summary>
        /// Every instance has this same id, so all of them are equal to each other under the base
        /// Equals.
        /// </summary>
        public override string UniqueId => "NEWIFACE$000000";
        public override void SetTable(MgmtView view)
        {
            view.InterfaceId = ERPConnection.CreateNewInterfaceId;
            view.TableId = null;
        }
        /// <summary>
        /// Only the id is set. The dialog's Interface object is left unchanged, while the table id
        /// and table object are cleared.
        /// </summary>
        public override void SetTable(MgmtDialog dialog)
        {
            dialog.InterfaceId = ERPConnection.CreateNewInterfaceId;
            dialog.TableId = null;
            dialog.Table = null;
        }
        public override void SetRefTable(MgmtTableColumn column)
        {
            column.ReferencedInterfaceId = ERPConnection.CreateNewInterfaceId;
            column.ReferencedTableId = null;
        }

        public override MgmtTableWrapperBase Clone() => new MgmtNewInterfaceWrapper(ElementCache);

        protected override IEnumerable<MgmtFieldWrapperBase> GetFields() => Array.Empty<MgmtFieldWrapperBase>();
    }

}
