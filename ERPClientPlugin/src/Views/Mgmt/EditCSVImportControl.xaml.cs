/*
 * Code-behind for a CSV import editor that stops combo box popups from opening while the editor is
 * read-only.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views.Mgmt
{
    /// <summary>
    /// Logic for EditCSVImportControl.xaml
    /// </summary>
    public partial class EditCSVImportControl : UserControl
    {
        public EditCSVImportControl()
        {
            InitializeComponent();
        }

        private void ComboBoxEdit_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            // A sender that is not a BaseEdit leaves Cancel false, so its popup still opens.
            e.Cancel = (sender as DevExpress.Xpf.Editors.BaseEdit)?.IsReadOnly ?? false;
        }
    }
}
