/*
 * Code-behind for the data import dialog; its handler stops read-only combo boxes from opening
 * their drop-down.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaction logic for EditDataImportDlg.xaml
    /// </summary>
    internal partial class EditDataImportDlg
    {
        public EditDataImportDlg()
        {
           InitializeComponent();
        }

        private void ComboBox_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            // A sender that is not a BaseEdit yields null, and ?? false then lets the popup open.
            e.Cancel = (sender as DevExpress.Xpf.Editors.BaseEdit)?.IsReadOnly ?? false;
        }
    }
}
