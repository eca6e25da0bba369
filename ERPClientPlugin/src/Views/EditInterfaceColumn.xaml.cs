using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
    /// <summary>
    /// Interaction logic for EditInterfaceColumn.xaml
    /// </summary>
    internal partial class EditInterfaceColumn : UserControl {
        public EditInterfaceColumn() {
            // Loads the XAML layout for a single interface column editor.
            InitializeComponent();
        }
    }
}
