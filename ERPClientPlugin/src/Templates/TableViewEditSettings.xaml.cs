using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace MelnoTec.DMS.ClientPlugin.ERP.Templates
{
    /// <summary>
    /// Interaction logic for TableViewEditSettings.xaml
    /// </summary>
    public partial class TableViewEditSettings : ResourceDictionary
    {
        public TableViewEditSettings()
        {
            InitializeComponent();
        }

        private void hle_RequestNavigation(object sender, HyperlinkEditRequestNavigationEventArgs e)
        {
            // Handled is set before any early return, so every exit path reports the event as
            // handled.
            e.Handled = true;
            string targetUrl = e.NavigationUrl?.ToString();
            if (string.IsNullOrEmpty(targetUrl))
                return;
            // Only absolute URIs with an http or https scheme pass; text without a scheme, or
            // another scheme such as mailto or file, is ignored silently.
            if (!Uri.TryCreate(targetUrl, UriKind.Absolute, out Uri targetUri)
                || (targetUri.Scheme != Uri.UriSchemeHttp && targetUri.Scheme != Uri.UriSchemeHttps))
                return;
            try
            {
                // Any exception from launching is logged and then shown to the user through
                // ErrorBox on the sending editor.
                Process.Start(targetUrl);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                ((sender as BaseEdit)).ErrorBox(Common.tr._("Failed to navigate to '{0}'", ex.Unwrap().Message), Common.tr._("Navigation error"));
            }
        }

        private void FileNameHyperlinkEdit_RequestNavigation(object sender, HyperlinkEditRequestNavigationEventArgs e)
        {
            e.Handled = true;
            var url = e.NavigationUrl?.ToString();
            if (string.IsNullOrWhiteSpace(url))
                return;

            string fileProtocol = "file://";
            var adjustedUrl = fileProtocol + url;

            try
            {
                Process.Start(adjustedUrl);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                ((sender as BaseEdit)).ErrorBox(Common.tr._("Failed to open the file '{0}'", ex.Unwrap().Message), Common.tr._("Navigation error"));
            }
        }

        private void mailTo_RequestNavigation(object sender, HyperlinkEditRequestNavigationEventArgs e)
        {
            e.Handled = true;
            
            Window ownerWindow = null;
            // ownerWindow stays null when the sender is not a DependencyObject or is not hosted in
            // a window.
            if (sender is DependencyObject)
                ownerWindow = Window.GetWindow(sender as DependencyObject);

            // When the editor sits inside an EmbeddedDialog, that dialog's Owner is used instead,
            // so MakeCall receives the outer window.
            if (ownerWindow is EmbeddedDialog)
                ownerWindow = ((EmbeddedDialog)ownerWindow).Owner;

            Helper.MakeCall(ownerWindow, e.NavigationUrl?.ToString());
        }

        /// <summary>
        /// The popup opens only when Tag holds true and EditValue is a non-empty string; a missing
        /// or non-bool Tag counts as false. A sender that is not a MemoEdit leaves Cancel
        /// unchanged.
        /// </summary>
        public void MemoEdit_Opening(object sender, OpenPopupEventArgs e)
        {
            if (sender is MemoEdit memoEdit)
            {
                var hasOpeningHandler = (memoEdit.Tag as bool?) ?? false;
                e.Cancel = !hasOpeningHandler
                           || string.IsNullOrEmpty(memoEdit.EditValue as string);
            }
        }
        private void PhoneNumberEdit_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Marking the ToolTipOpening event handled keeps the tooltip from being shown.
            e.Handled = true;
        }
    }
}
