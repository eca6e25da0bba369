/*
 * Dialog window that loads its XAML and stops the view editor's popup from opening when the editor
 * is read-only.
 */
using DevExpress.Xpf.Editors;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaktionslogik für EditViewDialogAction.xaml
    /// </summary>
    public partial class EditViewDialogAction : Window
    {
        public EditViewDialogAction()
        {
            InitializeComponent();
        }

        private void ctlView_OpenPopup(object sender, OpenPopupEventArgs e)
        {
            BaseEdit Edit = sender as BaseEdit;
            // The popup is cancelled when the sender is not a BaseEdit or is read-only, so
            // read-only editors show no dropdown.
            e.Cancel = Edit == null || Edit.IsReadOnly;
        }
    }
}
