using System.Windows.Controls;

namespace TorroNix.HomeView.Views
{
    /// <summary>The home view: the connections, the selected page's menu and tool buttons (DataContext: HomeViewModel).</summary>
    internal partial class HomeView : UserControl
    {
        public HomeView()
        {
            InitializeComponent();
        }
    }
}
