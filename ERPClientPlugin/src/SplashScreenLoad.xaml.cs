using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The content of the splash screen (can be a simple UserControl) 
    /// </summary>
    public partial class SplashScreenLoad : UserControl
    {
        /// <summary>
        /// Builds the XAML layout, with the info text above the progress bar.
        /// </summary>
        public SplashScreenLoad()
        {
            this.InitializeComponent();
        }
    }
}
