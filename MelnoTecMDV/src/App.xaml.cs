using System.Windows;

namespace TorroNix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Loads the application definition from App.xaml.
            this.InitializeComponent();
        }
    }
}
