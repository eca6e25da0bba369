namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Interaction logic for MultiFilePropertiesControl.xaml
    /// </summary>
    public partial class MultiFilePropertiesControl
    {
        public MultiFilePropertiesControl()
        {
            // Builds the view shown when several files are selected together.
            InitializeComponent();
        }
    }
}
