using System.Windows;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Config.Views;

namespace TorroNix.Config
{
    /// <summary>
    /// The user's own account on a server (AccountManagementModel: the devices that keep a login, the password, the
    /// second factor); the node the home view's "User management" entry opens ("&lt;server id&gt;/user").
    /// </summary>
    internal class AccountManagementItem : ConfigTreeItemBase
    {
        private readonly ServerConfigItem m_parent;
        private AccountManagementModel m_model;
        private AccountManagement m_editControl;

        public AccountManagementItem(ServerConfigItem parent)
            : base(parent, parent.Id + TreeIdSeperator + "user", MelnoTec.Common.tr._("Account"))
        {
            m_parent = parent;
            IconName = "User_16";
        }

        public SystemConnection Connection => m_parent?.Connection;

        internal IParentWindow Window => HelperService;

        public override FrameworkElement EditControl => m_editControl ??= new AccountManagement { DataContext = m_model ??= new AccountManagementModel(this) };

        public override void DisposeEditControl()
        {
            if (m_editControl != null)
                m_editControl.DataContext = null;
            m_editControl = null;
            m_model = null;
        }

        public override int SortIndex => 14;
    }
}
