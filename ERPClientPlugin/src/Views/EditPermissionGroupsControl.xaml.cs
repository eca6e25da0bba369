/*
 * Code-behind for a WPF user control whose constructor only loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for EditPermissionGroupsControl.xaml
    /// </summary>
    public partial class EditPermissionGroupsControl : UserControl
    {
        public EditPermissionGroupsControl()
        {
            InitializeComponent();
        }
    }
}
