using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>The user's own account page of a server.</summary>
    public partial class AccountManagement : UserControl
    {
        public AccountManagement()
        {
            InitializeComponent();
        }
    }
}
