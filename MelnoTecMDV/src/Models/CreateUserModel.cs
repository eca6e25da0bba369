/*
 * Backs a dialog that asks for a user name and password and offers a save-credentials option.
 * Close is enabled only when both fields are non-empty and sets Result to true. Cancel sets Result
 * to false. Both commands close the window through the helper service when one is available.
 */
using System;
using System.Windows.Ink;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common.WPF;
using MelnoTec.Common;

namespace TorroNix.Models;

internal class CreateUserModel : ViewModelBase
{
    public CreateUserModel()
    {
    }

    public IHelperService? HelperService => this.GetService<IHelperService>();

    public string? Password { get => GetValue<string>(); set => SetValue(value); }

    public string? UserName { get => GetValue<string>(); set => SetValue(value); }

    public bool SaveCredentials { get => GetValue<bool>(); set => SetValue(value); }

    public bool ShowSaveCrendialts { get => GetValue<bool>(); set => SetValue(value); }

    public bool Result { get; private set; }

    [Command]
    public void Close()
    {
        Result = true;
        HelperService?.CloseWindow();
    }

    public bool CanClose()
    {
        return !String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(Password);
    }

    [Command]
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
