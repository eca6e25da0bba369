/*
 * A context menu entry with a caller-given name that opens links for the table model's selected
 * entities. It requires an entry, and its command is enabled only when the model says the current
 * selection can open a link.
 */
using System.Linq;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class GotoLinkContextMenuAction : ContextMenuAction
    {
        private TableViewModel m_model;
        private readonly string m_name;
        public GotoLinkContextMenuAction(string name, TableViewModel model)
        {
            m_model = model;
            m_name = name;
        }
        public override string Name
        {
            get
            {
                return m_name;
            }
        }

        public override bool NeedsEntry
        {
            get
            {
                return true;
            }
        }

        public override ICommand<object> Command
        {
            get
            {
                // A new command is built on each read. Both delegates ignore the command parameter
                // and read SelectedEntities again at the moment they run.
                return new DelegateCommand<object>(a => m_model.OpenLink(m_model.SelectedEntities.ToArray()), a=>m_model.CanOpenLink(m_model.SelectedEntities.ToArray()));
            }
        }

        public override string IconName => "defaultgotolink.png";
    }
}
