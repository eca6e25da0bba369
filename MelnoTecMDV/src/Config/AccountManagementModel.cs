/*
 * Backs the account settings view: it lists the saved-login devices of the current user and lets
 * the user drop them, change the password, and set up or reset two-factor authentication. All
 * server access goes through the parent item's Connection, and the permission list in
 * Connection.Configuration decides which sections are shown and which commands are enabled. The
 * constructor calls ReloadData, which creates or clears the two device collections before filling
 * them, so RemoveDevice and the bindings always find non-null collections. Commands run their
 * server calls inside ProgressWrapper.RunJob and turn a server-supplied sub message into an error
 * box.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Windows;

namespace TorroNix.Config
{
    internal class AccountManagementModel : ViewModelBase
    {
        /// <summary>
        /// Source of Connection and of the owner Window used by every dialog and progress job; it
        /// is assigned before ReloadData runs in the constructor, because ReloadData reads
        /// Connection through it.
        /// </summary>
        AccountManagementItem m_parent;

        public AccountManagementModel(AccountManagementItem parent)
        {
            m_parent = parent;
            // Creates Devices and SelectedDeviceCollection, so bindings and the command guards
            // never see null collections.
            ReloadData();
        }

        /// <summary>
        /// Not cached: each read goes through m_parent, so every property reflects whatever
        /// connection the parent currently holds.
        /// </summary>
        internal SystemConnection Connection => m_parent.Connection;

        public ObservableCollection<DeviceData> Devices
        {
            get { return GetValue<ObservableCollection<DeviceData>>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Selection from the view; RemoveDevice deletes every entry in it, and both ReloadData and
        /// RemoveDevice reselect the first device when any remain.
        /// </summary>
        public ObservableCollection<DeviceData> SelectedDeviceCollection
        {
            get { return GetValue<ObservableCollection<DeviceData>>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// OldPassword, NewPassword and NewPasswordRepeated are bound to the view; ChangePassword
        /// empties all three in its finally block once it reaches the server call.
        /// </summary>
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

        public bool ShowDeviceManagement
        {
            // False when there is no configuration or no permission list; this gates device
            // loading in ReloadData and the RemoveDevice command.
            get { return Connection.Configuration?.Permissions?.Contains(MelnoTec.DMS.Connection.DMSConnection.DEVICE_MANAGEMENT) ?? false; }
        }

        public bool AllowPasswordChange
        {
            get
            {
                var config = Connection.Configuration;
                // Without a configuration the password command stays disabled.
                if(config == null)
                    return false;

                return Helper.HasPermission(config, "Login.ChangePassword");
            }
        }

        public bool ShowAutoLogin
        {
            get
            {
                var config = Connection.Configuration;
                // Inverted compared with the other checks: with no configuration the auto-login
                // option is shown, and it is hidden only when the Login.AutoLogin check succeeds.
                if (config == null)
                    return true;
                return !Helper.HasPermission(config, "Login.AutoLogin");
            }
        }

        public bool ShowTwoFactorActions => Connection.Configuration?.Permissions?.Contains(MelnoTec.DMS.Connection.DMSConnection.TWO_FACTOR_AUTH) ?? false;

        public string TwoFactorStatus
        {
            get
            {
                // Both branches report an active state; the required permission only adds the
                // suffix.
                if(Connection.Configuration?.Permissions?.Contains("Login.TwoFactorRequired") ?? false)
                    return tr.C_("Twofactor.Status", "Active (Required)");
                return tr.C_("Twofactor.Status", "Active");
            }
        }

        /// <summary>
        /// CanInitTwoFactor and CanReInitTwoFactor split self-service users by the required flag,
        /// so at most one is true; for example, SelfService plus Required gives Init false and
        /// ReInit true.
        /// </summary>
        public bool CanInitTwoFactor => (Connection.Configuration?.Permissions?.Contains("Login.TwoFactorSelfService") ?? false) 
                                        && !(Connection.Configuration?.Permissions?.Contains("Login.TwoFactorRequired") ?? false);

        public bool CanReInitTwoFactor => (Connection.Configuration?.Permissions?.Contains("Login.TwoFactorSelfService") ?? false) 
                                          && (Connection.Configuration?.Permissions?.Contains("Login.TwoFactorRequired") ?? false);

        public bool CanResetTwoFactor => Connection.Configuration?.Permissions?.Contains("Login.TwoFactorReset") ?? false;

        public bool TwoFactorAuthSupported => Connection.Configuration?.Permissions?.Contains(MelnoTec.DMS.Connection.DMSConnection.TWO_FACTOR_AUTH) ?? false;

        public string UserName => Connection.UserName;

        #region Command handler

        [Command]
        public void RemoveDevice()
        {
            // The selection is copied first because SelectedDeviceCollection is cleared and
            // Devices changes after the deletion.
            var entries = SelectedDeviceCollection.ToArray();
            if (entries?.Length == 0)
                return;

            MessageBoxResult res = MessageBoxResult.None;
            // A single device is named in the question, several get a generic prompt; any answer
            // but Yes returns before a server call.
            if (entries.Length == 1)
                res = Message.Question(m_parent.Window, MessageBoxImage.Exclamation, MelnoTec.Common.tr._("Do you really want to delete the device {0}?", entries.First().DeviceName));
            else
                res = Message.Question(m_parent.Window, MessageBoxImage.Exclamation, MelnoTec.Common.tr._("Do you really want to delete the selected devices?"));
            if (res != MessageBoxResult.Yes)
                return;

            try
            {
                Action<IProgressParentWindow> act = (_) =>
                {
                    // Each selected device becomes a SavedLogin carrying only its Id, and all of
                    // them are dropped in one call inside the progress job.
                    Connection.DropSavedLogins(entries.Select(d => (new SavedLogin { Id = d.Id })).ToArray());
                };
                ProgressWrapper.RunJob(m_parent.Window,
                                       MelnoTec.Common.tr.P_("Delete Device ..", "Delete Devices ..", entries.Length),
                                       act,
                                       ProgressWindow.Options.ShowText);
            }
            catch (Exception ex)
            {
                // The ContainerException wrapper is replaced by its inner exception so the
                // DMSException check below sees the server error.
                if (ex is ContainerException)
                    ex = ex.InnerException;
                var err = ex.Message;
                if (ex is DMSException dmsEx)
                {
                    // For failed or not-allowed functions the server's sub message replaces the
                    // general exception text.
                    if (dmsEx.Type == RequestResultType.DMS_E_FUNCTION_FAILED ||
                        dmsEx.Type == RequestResultType.DMS_E_FUNCTION_NOT_ALLOWED)
                    {
                        err = dmsEx.SubMessage;
                    }
                }
                Message.ErrorBox(m_parent.Window, MelnoTec.Common.tr.P_("Could not remove device:\n{0}",
                                                                          "Could not remove devices:\n{0}",
                                                                          entries.Length,
                                                                          err));
                // After a failure the local lists stay unchanged, so the view still shows every
                // device.
                return;
            }

            // The local lists change only after the server call succeeded; the first remaining
            // device becomes the selection.
            SelectedDeviceCollection.Clear();
            foreach (var device in entries)
                Devices.Remove(device);
            if (Devices?.Any() ?? false)
                SelectedDeviceCollection.Add(Devices.First());
        }

        /// <summary>
        /// Enables the RemoveDevice command: it needs the device-management permission and a
        /// non-empty selection.
        /// </summary>
        public bool CanRemoveDevice()
        {
            if (!ShowDeviceManagement)
                return false;
            return SelectedDeviceCollection?.Any() ?? false;
        }

        [Command]
        public void ChangePassword()
        {
            // The mismatch check comes before the try block, so returning here leaves the typed
            // passwords in the fields.
            if (!string.Equals(NewPassword, NewPasswordRepeated))
            {
                Message.ErrorBox(m_parent.Window, MelnoTec.Common.tr._("The entered passwords are not equal."));
                return;
            }

            try
            {
                // A fresh LoginHelper is built for each change from the content connection and a
                // login handler owned by the parent window; null passwords are sent as empty
                // strings.
                var loginHelper = new LoginHelper(Connection.ContentConnection, LoginHandling.GetLoginHandler(m_parent.Window, Connection.ContentConnection, false));
                loginHelper.ServerChangePassword(Connection.UserName, OldPassword ?? string.Empty, NewPassword ?? string.Empty, null);
            }
            catch (Exception ex)
            {
                if (ex is ContainerException)
                    ex = ex.InnerException;
                var err = ex.Message;
                if (ex is DMSException dmsEx)
                {
                    // Only a function-failed error with a non-empty sub message shows that sub
                    // message; other errors show the exception text.
                    if (dmsEx.Type == RequestResultType.DMS_E_FUNCTION_FAILED &&
                        !string.IsNullOrEmpty(dmsEx.SubMessage))
                    {
                        err = dmsEx.SubMessage;
                    }
                }
                Message.ErrorBox(m_parent.Window, MelnoTec.Common.tr._("Could not change the password:\n\n{0}", err));
            }
            finally
            {
                // Runs after success and after failure, so no password remains in the bound
                // fields.
                OldPassword = string.Empty;
                NewPassword = string.Empty;
                NewPasswordRepeated = string.Empty;
            }
        }

        /// <summary>
        /// Only the permission decides; whether the two new passwords match is checked when the
        /// command runs.
        /// </summary>
        public bool CanChangePassword() => AllowPasswordChange;

        #endregion

        /// <summary>
        /// Rebuilds the device list from the server; the collections are created on the first call
        /// and only cleared afterwards, so views keep the same bound instances.
        /// </summary>
        public void ReloadData()
        {
            if (SelectedDeviceCollection == null)
                SelectedDeviceCollection = new ObservableCollection<DeviceData>();
            else
                SelectedDeviceCollection.Clear();

            if (Devices == null)
                Devices = new ObservableCollection<DeviceData>();
            else
                Devices.Clear();

            // Raised before the permission check, so the view updates even when the method returns
            // early with empty lists.
            RaisePropertiesChanged(nameof(Devices), nameof(ShowDeviceManagement));
            if (!ShowDeviceManagement)
                return;

            IEnumerable<SavedLogin> savedLogins = null;
            try
            {
                // A load error is logged and leaves the list empty instead of reaching the caller.
                savedLogins = Connection?.GetSavedLogins();
            }
            catch (Exception ex)
            {
                Logging.WriteError("Could not load the saved logins.", ex);
                return;
            }

            if (savedLogins == null || !savedLogins.Any())
                return;

            // Each SavedLogin becomes a DeviceData in the order the server returned, and the first
            // one is then selected.
            foreach (var dev in savedLogins.Select(d => DeviceData.FromSavedLogin(d)))
            {
                Devices.Add(dev);
            }

            if (Devices?.Any() ?? false)
                SelectedDeviceCollection.Add(Devices.First());
        }

        #region Two Factor

        [Command]
        public void InitTwoFactor()
        {
            // Set inside the progress job's lambda and read after the job returns.
            SecondFactorInfo info = null;
            try
            {
                ProgressWrapper.RunJob(m_parent.Window,
                                       MelnoTec.Common.tr._("Initiate secure authentification ..."),
                                       (_) => info = Connection.ContentConnection.InitTwoFactor(),
                                       ProgressWindow.Options.ShowText);
            }
            catch (Exception boginEx)
            {
                // Unwrap is used here in place of the single ContainerException check of the other
                // commands.
                var ex = boginEx.Unwrap();
                var err = ex.Message;
                if (ex is DMSException dmsEx)
                {
                    if (dmsEx.Type == RequestResultType.DMS_E_FUNCTION_FAILED ||
                        dmsEx.Type == RequestResultType.DMS_E_FUNCTION_NOT_ALLOWED)
                    {
                        err = dmsEx.SubMessage;
                    }
                }
                Message.ErrorBox(m_parent.Window, MelnoTec.Common.tr._("Could initiate secure authentification:\n{0}", err));
                return;
            }

            // A null result from the service is reported as an error and never reaches the code
            // dialog.
            if (info == null)
            {
                Message.ErrorBox(m_parent.Window, MelnoTec.Common.tr._("Could initiate secure authentification:\n{0}", MelnoTec.Common.tr._("Uninitialized 'SecondFactorInfo' returned from service endpoint.")));
                return;
            }

            // Repeats until the user dismisses the code prompt, the code is confirmed, or an error
            // other than an invalid one-time password occurs; an invalid code shows a warning and
            // prompts again.
            while (true)
            {
                try
                {
                    string code;
                    // A false result from the dialog ends the loop with no server call; otherwise
                    // code holds the entered value.
                    if (!LoginHandling.GetLoginHandler(m_parent.Window, Connection.ContentConnection, false).InitSecondFactor(GetSecondFactorParams.None, info, out code))
                        break;

                    ProgressWrapper.RunJob(m_parent.Window,
                                           MelnoTec.Common.tr._("Confirm new authentification method ..."),
                                           (_) => Connection.ConfirmTwoFactor(code),
                                           ProgressWindow.Options.ShowText);
                    break;
                }
                catch (Exception boginEx)
                {
                    // A cancelled job ends the loop silently, without logging or an error box.
                    if (boginEx.IsSelfOrInnter<OperationCanceledException>())
                        break;
                    var ex = boginEx.Unwrap();
                    if (ex is DMSException dmsEx && dmsEx.Type == RequestResultType.DMS_E_LOGIN_2FA_INVALID)
                    {
                        Message.Warning(m_parent.Window, MelnoTec.Common.tr._("The entered One-Time Password was not valid. Please try it again."));
                        continue;
                    }

                    var err = ex.Message;
                    if (ex is DMSException dmsEx2 && dmsEx2.Type == RequestResultType.DMS_E_FUNCTION_FAILED &&
                        !string.IsNullOrEmpty(dmsEx2.SubMessage))
                    {
                        err = dmsEx2.SubMessage;
                    }
                    Logging.WriteException(ex);
                    Message.ErrorBox(m_parent.Window, MelnoTec.Common.tr._("Could initiate secure authentification:\n{0}", err));
                    break;
                }
                finally
                {
                    // Runs on every pass, including the retry after an invalid code, so the
                    // two-factor properties are read again after each attempt.
                    RaisePropertiesChanged();
                }

            }
        }

        [Command]
        public void ResetTwoFactor()
        {
            try
            {
                // Cancellation returns silently; any other error is logged and shown, and the
                // finally block refreshes all bound properties after success, cancel or failure.
                ProgressWrapper.RunJob(m_parent.Window,
                                       MelnoTec.Common.tr._("Deactivate secure authentification ..."),
                                       (_) => Connection.ContentConnection.ResetTwoFactor(),
                                       ProgressWindow.Options.ShowText);
            }
            catch (Exception boginEx)
            {
                if (boginEx.IsSelfOrInnter<OperationCanceledException>())
                    return;
                var ex = boginEx.Unwrap();
                var err = ex.Message;
                if (ex is DMSException dmsEx &&
                    dmsEx.Type == RequestResultType.DMS_E_FUNCTION_FAILED &&
                    !string.IsNullOrEmpty(dmsEx.SubMessage))
                {
                    err = dmsEx.SubMessage;
                }
                Logging.WriteException(ex);
                Message.ErrorBox(m_parent.Window, MelnoTec.Common.tr._("Could deactivate secure authentification:\n{0}", err));
            }
            finally
            {
                RaisePropertiesChanged();
            }
        }

        #endregion
    }
}
