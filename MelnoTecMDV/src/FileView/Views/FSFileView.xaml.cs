using System.Windows.Controls;

namespace TorroNix.FileView.Views
{
    /// <summary>
    /// The content list of a folder (its files and sub folders with their columns), bound to the
    /// file view model's items.
    /// </summary>
    internal partial class FSFileView : UserControl
    {
        public FSFileView()
        {
            InitializeComponent();
        }
    }
}
