using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for EditDashboard.xaml
    /// </summary>
    public partial class EditDashboard : Window
    {
        public EditDashboard()
        {
            InitializeComponent();
        }
    }
}
