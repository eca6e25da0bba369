using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for MgmtEditPermissionGroupsControl.xaml
    /// </summary>
    public partial class MgmtEditPermissionGroupsControl : UserControl
    {
        /// <summary>
        /// View for editing permission groups; all logic is in the XAML.
        /// </summary>
        public MgmtEditPermissionGroupsControl()
        {
            InitializeComponent();
        }
    }
}
