/*
 * Collects a client id, user name and password for a cloud login and passes them to
 * MainActions.AddCloud when LoginCommand runs. The command's enable check requires all three
 * fields to hold non-blank text. After a successful login the fields are cleared and
 * ConnectionAdded hands the new connection to listeners.
 */
using System;
using System.Windows.Ink;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Models;

internal class CloudCredentialModel : ViewModelBase
{
    /// <summary>
    /// Supplies the parent window at login time; if the delegate itself is null, null is passed as
    /// the parent.
    /// </summary>
    Func<IParentWindow?> m_getParent;

    public CloudCredentialModel(Func<IParentWindow?> getParent)
    {
        m_getParent = getParent;
        LoginCommand = new DelegateCommand(PerformLogin, CanPerformLogin);
    }

    public event EventHandler<DataEventArgs<SystemConnection>>? ConnectionAdded;

    public string ClientId { get => GetProperty(() => ClientId); set => SetProperty(() => ClientId, value); }

    public string UserName { get => GetProperty(() => UserName); set => SetProperty(() => UserName, value); }

    public string Password { get => GetProperty(() => Password); set => SetProperty(() => Password, value); }

    public DelegateCommand LoginCommand { get => GetProperty(() => LoginCommand); set => SetProperty(() => LoginCommand, value); }

    public void ResetValues()
    {
        ClientId = string.Empty;
        UserName = string.Empty;
        Password = string.Empty;
    }

    private void PerformLogin()
    {
        try
        {
            // If this returns null, nothing is added: the fields keep their values and no event
            // fires. Exceptions are logged and swallowed, so no failure reaches the caller.
            var connection = MainActions.AddCloud(m_getParent?.Invoke(), ClientId, UserName, Password);
            if (connection is not null)
            {
                // The fields are cleared before the event is raised, so handlers already see an
                // empty form.
                ResetValues();
                ConnectionAdded?.Invoke(this, new DataEventArgs<SystemConnection>(connection));
            }
        }
        catch (Exception ex)
        {
            MelnoTec.Common.Logging.WriteException(ex);
        }
    }

    private bool CanPerformLogin()
    {
        return
            !String.IsNullOrWhiteSpace(ClientId) &&
            !String.IsNullOrWhiteSpace(UserName) &&
            !String.IsNullOrWhiteSpace(Password);
    }
}
