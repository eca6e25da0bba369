/*
 * Sets the starting keyboard focus of the password-change dialog once the window has loaded.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace TorroNix.Views;

/// <summary>
///     Interaktionslogik für ChangePasswordDialog.xaml
/// </summary>
public partial class ChangePasswordDialog
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="ChangePasswordDialog" /> class.
    /// </summary>
    public ChangePasswordDialog()
    {
        InitializeComponent();
        // Checks run in order and the first match gets focus: the old-password fields while the
        // masked old password is still blank, then the masked new-password field, then the clear
        // new-password field. If none match, focus is not changed.
        Loaded +=
            delegate
            {
                if (oldPw.Visibility == Visibility.Visible &&
                    string.IsNullOrWhiteSpace(oldPw.DisplayText))
                {
                    oldPw.Focus();
                }
                else if (oldPwClear.Visibility == Visibility.Visible &&
                         string.IsNullOrWhiteSpace(oldPw.DisplayText))
                {
                    oldPwClear.Focus();
                }
                else if (newPw.Visibility == Visibility.Visible)
                {
                    newPw.Focus();
                }
                else if (newPwClear.Visibility == Visibility.Visible)
                {
                    newPwClear.Focus();
                }
            };
    }
}
