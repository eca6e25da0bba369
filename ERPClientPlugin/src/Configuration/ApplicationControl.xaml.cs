/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    public partial class ApplicationControl : UserControl
    {
        public ApplicationControl()
        {
            InitializeComponent();
        }
    }
}
