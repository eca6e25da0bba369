using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
    /// <summary>
    /// Interaction logic for EditTableColumn.xaml
    /// </summary>
    internal partial class EditTableColumn : UserControl {
        public EditTableColumn() {
            // Loads the XAML layout for a single table column editor.
            InitializeComponent();
        }
    }
}
