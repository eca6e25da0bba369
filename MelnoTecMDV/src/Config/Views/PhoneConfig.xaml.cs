using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for PhoneConfig.xaml
    /// </summary>
    public partial class PhoneConfig : UserControl
    {
        public PhoneConfig()
        {
            // This control adds nothing beyond its markup.
            InitializeComponent();
        }
    }
}
