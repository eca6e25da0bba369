/*
 * Keeps the connection addon and the dialog field handed to the constructor in two private fields;
 * the class holds no other state.
 */
using MelnoTec.DMS.App.Connect;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Contains directory configuration data for an EntityDialogPropertyModelBase
    /// </summary>
    internal class DirectoryConfig
    {
        private ConnectionAddon m_addon;
        private ERPDialogField m_field;

        public DirectoryConfig(ConnectionAddon addon, ERPDialogField field)
        {
            m_addon = addon;
            m_field = field;
        }
    }
}
