/*
 * User control with no logic of its own; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace TorroNix.Preview.Views
{
    /// <summary>
    /// Interaktionslogik für PreviewContainer.xaml
    /// </summary>
    public partial class PreviewContainer : UserControl
    {
        public PreviewContainer()
        {
            InitializeComponent();
        }
    }
}
