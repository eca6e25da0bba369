/*
 * Code-behind for a tab control that calls OnShown on its DocumentConfigModel each time it becomes
 * visible, and keeps combo box popups from opening while that model is read-only.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public partial class DocumentSettingsControl : DXTabControl
    {
        public DocumentSettingsControl()
        {
            InitializeComponent();
        }

        private void TabControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool && (bool)e.NewValue == true)
            {
                (DataContext as DocumentConfigModel)?.OnShown();
            }
        }

        private void ComboBoxEdit_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            // If DataContext is not a DocumentConfigModel, the null result falls back to true, so
            // the popup is cancelled and cannot open.
            e.Cancel = (DataContext as DocumentConfigModel)?.IsReadOnly ?? true;
        }
    }
}
