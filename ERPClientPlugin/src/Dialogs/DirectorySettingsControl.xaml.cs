/*
 * Code-behind for a tab control whose view model is told when the control becomes visible and
 * whose combo box popups stay shut while the view model is read-only.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public partial class DirectorySettingsControl : DXTabControl
    {
        public DirectorySettingsControl()
        {
            InitializeComponent();
        }

        private void TabControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is boxed, so it is type-checked before the cast; only a change to visible
            // calls OnShown.
            if (e.NewValue is bool && (bool)e.NewValue == true)
            {
                (DataContext as DocumentConfigModel)?.OnShown();
            }
        }

        private void ComboBoxEdit_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            // Cancelling the popup keeps the value from being changed; with no ConfigModelBase as
            // DataContext, the result is true and the popup is cancelled too.
            e.Cancel = (DataContext as ConfigModelBase)?.IsReadOnly ?? true;
        }
    }
}
