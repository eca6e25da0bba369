namespace TorroNix.PropertiesManagement.Views
{
	/// <summary>
	/// Interaction logic for ServerPropertiesControl.xaml
	/// </summary>
	public partial class ServerPropertiesControl
	{
        public ServerPropertiesControl()
		{
            // Builds the server view from XAML.
            InitializeComponent();
		}
	}
}
