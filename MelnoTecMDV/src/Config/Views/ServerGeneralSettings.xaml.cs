using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for ServerGeneralSettings.xaml
    /// </summary>
    public partial class ServerGeneralSettings : UserControl
    {
        public ServerGeneralSettings()
        {
            // This control adds nothing beyond its markup.
            InitializeComponent();
        }
    }
}
