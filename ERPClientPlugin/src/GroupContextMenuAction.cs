/*
 * A context menu entry that takes its name and icon from an ERP view action but carries no command
 * and needs no entry.
 */
using MelnoTec.ERP.Connection;
using NGettext;
using System.ComponentModel;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class GroupContextMenuAction : ContextMenuAction
    {
        private TableViewModel m_model;
        private MelnoTec.ERP.Connection.ERPViewAction m_action;
        public GroupContextMenuAction(MelnoTec.ERP.Connection.ERPViewAction action, TableViewModel model)
        {
            m_model = model;
            m_action = action;
        }
        public override string Name
        {
            get
            {
                // The context menu display name wins when it has non-blank text. Otherwise the
                // action's general display name is used, even if that one is blank.
                if (!string.IsNullOrWhiteSpace(m_action.ContextMenuDisplayName))
                    return m_action.ContextMenuDisplayName;
                return this.m_action.DisplayName;
            }
        }

        public override bool NeedsEntry
        {
            get
            {
                return false;
            }
        }

        public override string IconName
        {
            get { return this.m_action.IconName; }
        }

        public override DevExpress.Mvvm.ICommand<object> Command
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The clone shares the same action and model instances; only the wrapper object is new.
        /// </summary>
        public GroupContextMenuAction Clone() 
        {
            return new GroupContextMenuAction(this.m_action, this.m_model);
        }
    }
}
