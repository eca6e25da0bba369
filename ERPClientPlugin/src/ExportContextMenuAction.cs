/*
 * Context-menu entry that runs an export action on a table view. Executing it passes the view, the
 * active form of the action, and either the selected or all entities to the export helper. Whether
 * it is enabled depends on the selection and on the action's settings.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class ExportContextMenuAction : ContextMenuAction
    {
        private ERPViewAction m_action;
        private string m_overrideName;
        private TableViewModel m_model;

        public ExportContextMenuAction(ERPViewAction action, TableViewModel model, string overrideName = null)
        {
            m_model = model;
            m_action = action;
            m_overrideName = overrideName;
        }

        /// <summary>
        /// The override name wins; otherwise the context-menu name is used, falling back to the
        /// display name when that is null or empty.
        /// </summary>
        public override string Name => m_overrideName != null ? m_overrideName : (string.IsNullOrEmpty(m_action.ContextMenuDisplayName) ? m_action.DisplayName : m_action.ContextMenuDisplayName);

        public override bool NeedsEntry => true;

        public override DevExpress.Mvvm.ICommand<object> Command
        {
            // Builds a new command object on each read.
            get { return new DelegateCommand<object>(DoCommand, CanExecute); }
        }

        public override string IconName => m_action.IconName;

        private void DoCommand(object obj)
        {
            ExportHelper.DoExport(
                    m_model.HelperService,
                    m_model.View,
                    m_model.GetActiveViewAction(m_action),
                    m_model.GetEntities(m_action.UseWholeView),
                    m_model
                    );
        }

        private bool CanExecute(object obj)
        {
            // Whole-view actions depend only on the view having entities.
            if (m_action.UseWholeView) return m_model.HasEntitites(m_action.UseWholeView);

            // Actions on a selection need at least one selected entity; a null model or a null
            // selection counts as none.
            if (m_model?.SelectedEntities?.Any() != true) return false;

            // Only an export config that explicitly disallows multi-export limits the selection to
            // one entity; without a config, any count passes.
            if (m_action.ExportConfig?.MultiExport == false && m_model.SelectedEntities.Count > 1) return false;
            if (!string.IsNullOrEmpty(m_action.ConditionField))
            {
                foreach (var entity in m_model.SelectedEntities)
                {
                    var res = EntityCopyHelper.GetValue(entity, m_action.ConditionField);
                    // Every selected entity must hold boolean true in the condition field; a null,
                    // non-boolean or false value disables the action.
                    if (res == null || !(res is bool) || !(bool)res)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
