/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for EditInterfaceControl.xaml
    /// </summary>
    public partial class EditInterfaceControl : UserControl
    {
        public EditInterfaceControl()
        {
            InitializeComponent();
        }
    }
}
