/*
 * View model for a credentials prompt. The view binds the caption, message, user name, password
 * and the flags that show or hide optional parts. Close and Cancel each record Result and then
 * close the window through IHelperService, and the caller reads Result after the dialog returns.
 * CanClose requires a user name only when the user-name field is shown.
 */
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using System.Windows;

namespace TorroNix.Models
{
    class AskPasswordModel : ViewModelBase
    {
        public AskPasswordModel()
        {
        }

        /// <summary>
        /// Looked up on each access from the services attached to the view; it can be null, hence
        /// the null-conditional calls.
        /// </summary>
        public IHelperService HelperService
        {
            get { return GetService<IHelperService>(); }
        }

        public string Caption
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Message
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Username
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Password
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool ShowUsername
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool ShowSavePassword
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool SavePassword
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool ShowPasswordUnprotect
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool Result { get; private set; }

        [DevExpress.Mvvm.DataAnnotations.CommandAttribute]
        public void Close()
        {
            // Result is set before the window closes, so code that runs on close already sees the
            // choice.
            Result = true;
            HelperService?.CloseWindow();
        }

        public bool CanClose()
        {
            // The password itself is never checked; with ShowUsername false an empty user name is
            // also accepted.
            if (ShowUsername && string.IsNullOrEmpty(Username))
                return false;

            return true;
        }

        [DevExpress.Mvvm.DataAnnotations.CommandAttribute]
        public void Cancel()
        {
            Result = false;
            HelperService?.CloseWindow();
        }

        public bool CanCancel()
        {
            return true;
        }
    }
}
