/*
 * Code-behind for a WPF user control whose constructor only builds the layout defined in its XAML.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    public partial class EditDMSPermissionConfigsControl : UserControl
    {
        public EditDMSPermissionConfigsControl()
        {
            InitializeComponent();
        }
    }
}
