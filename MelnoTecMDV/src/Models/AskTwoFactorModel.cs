/*
 * View model for a two-factor code prompt, with the same Close/Cancel pattern as the password
 * prompt: each records Result and closes through IHelperService. Close stays blocked until some
 * code has been entered.
 */
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using System.Windows;

namespace TorroNix.Models
{
    class AskTwoFactorModel : ViewModelBase
    {
        public AskTwoFactorModel()
        {
            // Code starts empty rather than null, so CanClose is false from the start.
            this.Code = string.Empty;
        }

        public IHelperService HelperService
        {
            get { return GetService<IHelperService>(); }
        }

        public string Code
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool CanTrustDevice
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool TrustDevice
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool Result { get; private set; }

        [DevExpress.Mvvm.DataAnnotations.CommandAttribute]
        public void Close()
        {
            Result = true;
            HelperService?.CloseWindow();
        }

        public bool CanClose()
        {
            // Only null or empty is rejected; a code of spaces passes this check.
            if (string.IsNullOrEmpty(Code))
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
