/*
 * Context menu entry that asks the table model to print barcodes for an ERP view action. It shows
 * the action's context menu name, or its display name when that is blank, and needs no selected
 * entry.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class PrepareScanContextMenuAction : ContextMenuAction
    {
        private TableViewModel m_model;
        private ERPViewAction m_action;

        public PrepareScanContextMenuAction(ERPViewAction action, TableViewModel model)
        {
            m_model = model;
            m_action = action;
        }

        /// <summary>
        /// A new command is created on each read; its enabled state comes only from
        /// CanPrintBarcodes and ignores the parameter.
        /// </summary>
        public override ICommand<object> Command => new DelegateCommand<object>(a => { m_model.PrintBarcodes(m_action); }, a => m_model.CanPrintBarcodes());

        public override string IconName => m_action.IconName;

        public override string Name => string.IsNullOrWhiteSpace(m_action.ContextMenuDisplayName)
            ? m_action.DisplayName :
            m_action.ContextMenuDisplayName;

        public override bool NeedsEntry => false;
    }
}
