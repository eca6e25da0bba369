namespace TorroNix.PropertiesManagement.Views
{ 
    /// <summary>
    /// Interaction logic for PacPropertiesControl.xaml
    /// </summary>
    public partial class PacPropertiesControl
    {

        public PacPropertiesControl()
        {
            // Builds the properties view from XAML.
            InitializeComponent();
        }
    }
}
