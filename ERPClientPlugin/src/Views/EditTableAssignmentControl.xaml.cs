/*
 * Code-behind for a WPF user control; its constructor only builds the XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
    /// <summary>
    /// Interaction logic for EditTableAssignmentControl.xaml
    /// </summary>
    public partial class EditTableAssignmentControl : UserControl {
        public EditTableAssignmentControl() {
            InitializeComponent();
        }
    }
}
