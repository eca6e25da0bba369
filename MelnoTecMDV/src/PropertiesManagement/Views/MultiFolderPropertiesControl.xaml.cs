namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Interaction logic for MultiFolderPropertiesControl.xaml
    /// </summary>
    public partial class MultiFolderPropertiesControl
    {
        public MultiFolderPropertiesControl()
        {
            // Builds the view shown when several folders are selected together.
            InitializeComponent();
        }
    }
}
