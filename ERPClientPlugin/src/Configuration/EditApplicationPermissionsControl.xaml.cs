/*
 * Code-behind for the application permissions editor; it only loads its XAML.
 */
using System.Linq.Expressions;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    public partial class EditApplicationPermissionsControl : UserControl
    {
        public EditApplicationPermissionsControl()
        {
            InitializeComponent();
        }
    }
}
