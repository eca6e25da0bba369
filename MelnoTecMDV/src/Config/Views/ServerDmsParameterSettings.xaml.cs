/*
 * Code-behind for a WPF user control whose constructor does nothing beyond loading its markup with
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for ServerDmsParameterSettings.xaml
    /// </summary>
    public partial class ServerDmsParameterSettings : UserControl
    {
        public ServerDmsParameterSettings()
        {
            InitializeComponent();
        }
    }
}
