/*
 * A dialog that works against a SystemConnection and closes with a false result when the user
 * closes it or the connection reports a lost session. The SessionLost subscription lasts only
 * while the view is open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using DevExpress.Xpf.Core;

namespace TorroNix.Views
{
    /// <summary>
    /// Interaction logic for InviteUser.xaml
    /// </summary>
    internal partial class InviteUser : ThemedWindow
    {
        SystemConnection conn;

        public InviteUser(SystemConnection conn)
        {
            this.InitializeComponent();
            this.conn = conn;
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void HandleViewOpened (object sender, RoutedEventArgs e)
        {
            // Unsubscribed in HandleViewClosed, so the connection does not keep calling into a
            // closed dialog.
            this.conn.SessionLost += this.HandleSessionLost;
            
            Keyboard.Focus(this.nameBox);
        }

        private void HandleViewClosed (object sender, EventArgs e)
        {
            this.conn.SessionLost -= this.HandleSessionLost;
        }

        private void HandleSessionLost(object sender, SessionLostEventArgs e)
        {
            // SessionLost may be raised off the UI thread, so the handler posts itself back to the
            // dispatcher before setting DialogResult.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new EventHandler<SessionLostEventArgs>(this.HandleSessionLost), sender, e);
                return;
            }

            DialogResult = false;
        }

        private void NameBoxKeydownClick (object sender, ExecutedRoutedEventArgs e)
        {
            // Moves focus to the next element, so the command on the name box advances through the
            // form.
            var tra = new TraversalRequest(FocusNavigationDirection.Next);
            (Keyboard.FocusedElement as UIElement)?.MoveFocus(tra);
        }

        private void Label_MouseUp (object sender, MouseButtonEventArgs e)
        {
            // A null state counts as unchecked, so clicking the label always flips the checkbox to
            // a definite value.
            this.allowWriteAccessCheckBox.IsChecked = !(this.allowWriteAccessCheckBox.IsChecked ?? false);
        }
    }
}
