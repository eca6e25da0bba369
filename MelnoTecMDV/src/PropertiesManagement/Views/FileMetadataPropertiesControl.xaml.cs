namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Interaction logic for FileMetadataPropertiesControl.xaml
    /// </summary>
    public partial class FileMetadataPropertiesControl
    {
        public FileMetadataPropertiesControl()
        {
            // Builds the tab content declared in XAML; bindings read the tab model from the
            // DataContext.
            InitializeComponent();
        }
    }
}
