/*
 * Toolbar item that stands in for one of several actions. It shows the name and icon of the first
 * sub-item whose command can execute, or of the root item when none can, and running it executes
 * that item's command. The choice is recomputed each time the command's can-execute state is
 * queried.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Docking;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class ExclusiveActionToolbarItemModel : ToolbarItemModel
    {
        private ToolbarItemModel m_rootModel;
        private ToolbarItemModel[] m_subModels;
        private ToolbarItemModel m_model;

        public ExclusiveActionToolbarItemModel(ToolbarItemModel root, ToolbarItemModel[] subItems)
        {
            m_rootModel = root;
            m_subModels = subItems;
            UpdateModel();
            Command = new DevExpress.Mvvm.DelegateCommand(() => { m_model.Command?.Execute(null); }, () => { return CanExecute(); });
        }

        public override IEnumerable<string> AlternativeNames => new[] { m_rootModel.Name }.Concat(m_subModels.Select(a => a.Name));

        private void UpdateModel()
        {
            // E.g. if only the second of three sub-items can execute, that one is shown; if none
            // can, the root is shown.
            var model = m_subModels.FirstOrDefault(a => a.Command?.CanExecute(null) == true) ?? m_rootModel;
            if (model != m_model)
            {
                m_model = model;
                Name = model.Name;
                IconName = model.IconName;
            }
        }

        private bool CanExecute()
        {
            UpdateModel();
            return m_model.Command?.CanExecute(null) == true;
        }
    }
}
