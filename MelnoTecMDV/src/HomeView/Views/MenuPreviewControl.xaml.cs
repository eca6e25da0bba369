using System.Windows.Controls;

namespace TorroNix.HomeView.Views
{
    /// <summary>The preview of a home view menu entry that plug-ins' menu editors show.</summary>
    internal partial class MenuPreviewControl : UserControl
    {
        public MenuPreviewControl()
        {
            InitializeComponent();
        }
    }
}
