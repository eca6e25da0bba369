namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Interaction logic for PacConfigurationControl.xaml
    /// </summary>
    public partial class PacConfigurationControl
    {
        public PacConfigurationControl()
        {
            // Builds the configuration view from XAML.
            InitializeComponent();
        }
    }
}
