using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Config
{
    /// <summary>
    /// The account page of a server in the configuration tree (AccountManagementModel: the user's devices, password,
    /// second factor): the model reaches the server and the window through it.
    /// </summary>
    internal class AccountManagementItem : ConfigTreeItemBase
    {
        private readonly ServerConfigItem m_parent;

        public AccountManagementItem(ServerConfigItem parent)
            : base(parent, parent.Id + " - AccountManagement", MelnoTec.Common.tr._("Account"))
        {
            m_parent = parent;
            IconName = "User_16";
        }

        public SystemConnection Connection => m_parent?.Connection;

        internal IParentWindow Window => HelperService;
    }
}
