using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for ServerMailSettings.xaml
    /// </summary>
    public partial class ServerMailSettings : UserControl
    {
        public ServerMailSettings()
        {
            // This control adds nothing beyond its markup.
            InitializeComponent();
        }
    }
}
