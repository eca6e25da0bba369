/*
 * View model for a change-password dialog. The constructor seeds the server, user, old password
 * and option flags. ChangePassword checks the new password against its repeated entry, shows a
 * mismatch dialog over the current window when they differ, and otherwise sets the window's
 * DialogResult to true. The repeated entry is needed only while the password is not shown in clear
 * text. Turning clear display on wipes the repeated field, and CanChangePassword decides when the
 * command is enabled.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using DevExpress.Mvvm.LightweightPubSubMessengerExtensions;
using System;
using System.Windows;
using CommonStrings = MelnoTec.Common.tr;

namespace TorroNix.Models
{
    class ChangePasswordModel : ViewModelBase
    {
        /// <summary>
        /// When true, CanChangePassword enables the command whatever the fields hold.
        /// </summary>
        private bool m_allowEmptyPassword;
        /// <summary>
        /// Created lazily from the helper's current window the first time a mismatch dialog is
        /// needed, then reused.
        /// </summary>
        private IParentWindow m_parentWindow;

        public ChangePasswordModel(string server, string user, string currentPassword,
                                   bool allowEmptyPassword = false, bool allowPasswordInClear = false,
                                   bool needsOldPassword = true)
        {
            m_allowEmptyPassword = allowEmptyPassword;

            ServerName = server;
            User = user;
            OldPassword = currentPassword;
            AllowShowPasswordInClear = allowPasswordInClear;
            // Clear display starts off, so a repeated password is required at first.
            ShowPasswordInClear = false;
            NeedsOldPassword = needsOldPassword;
        }

        public IHelperService HelperService
        {
            get { return GetService<IHelperService>(); }
        }

        public string ServerName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string User
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool NeedsOldPassword
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string OldPassword
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string NewPassword
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string NewPasswordRepeated
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool ShowPasswordInClear
        {
            get { return GetValue<bool>(); }
            // The callback runs after the value changes, so switching clear display on empties the
            // repeated field.
            set { SetValue(value, this.CheckAndClearRepeated); }
        }

        private void CheckAndClearRepeated()
        {
            if (this.ShowPasswordInClear)
                this.NewPasswordRepeated = string.Empty;
        }

        public bool AllowShowPasswordInClear
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        private bool NeedsRepeatedPassword
        {
            // E.g. AllowShowPasswordInClear and ShowPasswordInClear both true gives false (no
            // repeat needed). If showing in clear is not allowed, a repeat is required even while
            // ShowPasswordInClear is true.
            get { return !this.AllowShowPasswordInClear || !this.ShowPasswordInClear; }
        }

        private bool IsNewPasswordSet
        {
            // Whitespace-only input counts as not set.
            get { return !string.IsNullOrWhiteSpace(this.NewPassword); }
        }

        private bool IsRepeatedPasswordSet
        {
            get { return !string.IsNullOrWhiteSpace(this.NewPasswordRepeated); }
        }

        [DevExpress.Mvvm.DataAnnotations.CommandAttribute]
        public void ChangePassword()
        {
            bool passwordsEqual = true;
            // If a new password is set, it must equal the repeat exactly with ordinal,
            // case-sensitive comparison, so "abc" and "abc " mismatch. If it is blank, the repeat
            // must be blank too.
            if (NeedsRepeatedPassword)
            {
                if (IsNewPasswordSet)
                    passwordsEqual = NewPassword.Equals(NewPasswordRepeated);
                else
                    passwordsEqual = !IsRepeatedPasswordSet;
            }

            if (!passwordsEqual)
            {
                var dm = new SimpleTaskDialogModel(CommonStrings._("Password mismatch"))
                {
                    CheckBoxVisible = false,
                    ButtonText = CommonStrings._("OK")
                };
                dm.AddControl(new SimpleTaskIconLabel()
                {
                    Text = CommonStrings._("Passwords don't match."),
                    Description = CommonStrings._("Please make sure that you have entered the new password correctly in both fields.")
                });

                var dmBox = new SimpleTaskDialog()
                {
                    DataContext = dm
                };

                // Without a parent window or a current window, no dialog is shown and the method
                // just returns.
                if (m_parentWindow is null && HelperService?.CurrentWindow != null)
                {
                    m_parentWindow = new WpfParentWindow(HelperService.CurrentWindow);
                }
                m_parentWindow?.HostDialog(dmBox);

                // Returning here leaves the dialog open with DialogResult unset so the user can
                // correct the input.
                return;
            }

            // set result
            if (HelperService?.CurrentWindow != null)
                HelperService.CurrentWindow.DialogResult = true;
        }

        public bool CanChangePassword()
        {
            if (m_allowEmptyPassword)
                return true;

            // E.g. new password set, repeat empty, clear display allowed and on:
            // NeedsRepeatedPassword is false, so the command is enabled.
            return IsNewPasswordSet && (IsRepeatedPasswordSet || !NeedsRepeatedPassword);
        }
    }
}
