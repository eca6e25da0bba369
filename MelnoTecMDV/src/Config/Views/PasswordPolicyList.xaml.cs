using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for PasswordPolicyList.xaml
    /// </summary>
    public partial class PasswordPolicyList : UserControl
    {
        public PasswordPolicyList()
        {
            // This control adds nothing beyond its markup.
            InitializeComponent();
        }
    }
}
