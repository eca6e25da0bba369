/*
 * Code-behind for the scheduler editor control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views.Mgmt
{
    /// <summary>
    /// Interaction logic for EditSchedulerControl.xaml
    /// </summary>
    public partial class MgmtEditSchedulerControl : UserControl
    {
        public MgmtEditSchedulerControl()
        {
            InitializeComponent();
        }
    }
}
