/*
 * Code-behind for a WPF user control; the constructor just calls InitializeComponent to load the
 * markup.
 */
using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for ServerImpersonalisation.xaml
    /// </summary>
    public partial class ServerImpersonalisation : UserControl
    {
        public ServerImpersonalisation()
        {
            InitializeComponent();
        }
    }
}
