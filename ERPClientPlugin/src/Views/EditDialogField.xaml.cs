using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for EditDialogField.xaml
    /// </summary>
    internal partial class EditDialogField : UserControl
    {
        public EditDialogField()
        {
            // Loads the XAML layout for a single dialog field editor.
            InitializeComponent();
        }
    }
}
