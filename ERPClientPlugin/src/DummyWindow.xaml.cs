/*
 * Empty WPF window whose constructor only loads its XAML markup.
 */
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaktionslogik für DummyWindow.xaml
    /// </summary>
    public partial class DummyWindow : Window
    {
        public DummyWindow()
        {
            this.InitializeComponent();
        }
    }
}
