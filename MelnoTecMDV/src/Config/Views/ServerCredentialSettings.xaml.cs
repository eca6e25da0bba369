/*
 * Code-behind for a WPF user control; its constructor only loads the control's markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for ServerCredentialSettings.xaml
    /// </summary>
    public partial class ServerCredentialSettings : UserControl
    {
        public ServerCredentialSettings()
        {
            InitializeComponent();
        }
    }
}
