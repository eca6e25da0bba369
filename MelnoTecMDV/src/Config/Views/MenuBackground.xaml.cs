using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>The server's menu bar background page (MenuBackgroundItem).</summary>
    public partial class MenuBackground : UserControl
    {
        public MenuBackground()
        {
            InitializeComponent();
        }
    }
}
