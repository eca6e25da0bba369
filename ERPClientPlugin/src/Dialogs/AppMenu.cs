using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for AppMenu.xaml
    /// </summary>
    public partial class AppMenu : UserControl
    {
        /// <summary>
        /// Builds the control's visual tree from its XAML.
        /// </summary>
        public AppMenu()
        {
            this.InitializeComponent();
        }
    }
}
