/*
 * Code-behind for a user control that loads its XAML layout and blocks combo box popups from
 * opening on read-only editors.
 */
using DevExpress.Xpf.Editors;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for EditImportConfigControl.xaml
    /// </summary>
    public partial class EditImportConfigControl : UserControl
    {
        public EditImportConfigControl()
        {
            InitializeComponent();
        }

        private void ComboBoxEdit_PopupOpening(object sender, OpenPopupEventArgs e) {
            // A sender that is not a BaseEdit falls back to false, so its popup still opens.
            e.Cancel = (sender as BaseEdit)?.IsReadOnly ?? false;
        }

    }
}
