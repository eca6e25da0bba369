namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Interaction logic for GenericPropertiesTabControl.xaml
    /// </summary>
    public partial class GenericPropertiesTabControl
    {
        public GenericPropertiesTabControl()
        {
            // Builds the generic tab layout declared in XAML before any binding is applied.
            InitializeComponent();
        }
    }
}
