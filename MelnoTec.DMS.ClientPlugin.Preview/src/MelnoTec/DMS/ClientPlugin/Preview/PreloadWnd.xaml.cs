/*
 * Window that closes itself as soon as it has been loaded.
 */
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.Preview
{

    public partial class PreloadWnd : Window
    {
        public PreloadWnd()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the Loaded event, so the window is shown and then closed right away.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
