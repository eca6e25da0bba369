using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>The client's general settings page.</summary>
    public partial class LocalGeneralConfig : UserControl
    {
        /// <summary>
        /// Only loads the page's XAML.
        /// </summary>
        public LocalGeneralConfig()
        {
            InitializeComponent();
        }
    }
}
