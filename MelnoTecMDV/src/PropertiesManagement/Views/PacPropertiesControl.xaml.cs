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

        // A password box has no bindable password: the typed passwords go to the model.
        private void Password1_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is Models.TabModels.PacPropertiesTabModel model)
                model.Password1 = password1.Password;
        }

        private void Password2_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is Models.TabModels.PacPropertiesTabModel model)
                model.Password2 = password2.Password;
        }
    }
}
