using TorroNix.Models;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.Common.GUI;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Xpf.Core.ServerMode;
using System;
using System.Linq;
using System.Windows;

/// <summary>
/// Die Class <see cref="LoginHandling"/> stellt die Methoden für den Login in den diversen 
/// Arten von Verbindungen zu DMS-Systemen zur Verfügung.
/// </summary>
namespace TorroNix
{
    /// <summary>
    /// Method die einen LoginHandler für eine Connection liefert
    /// </summary>
    internal class LoginHandling
    {
        /// <summary>
        /// Method GetSimpleLoginHandler liefert einen <see cref="ILoginHandler"/> über die Werte:
        /// <see cref="IParentWindow"/>, <see cref="DMSConnection"/>, UserName und  Password
        /// </summary>
        /// <param name="pwin">Instance einer AppWindow</param>
        /// <param name="conn">Connection <see cref="DMSConnection"/> </param>
        /// <param name="username">UserName als String</param>
        /// <param name="password">Password als String</param>
        /// <returns>liefert ein <see cref="ILoginHandler"/></returns>
        public static ILoginHandler GetSimpleLoginHandler (IParentWindow pwin, DMSConnection conn, string username, string password)
        {
            return new SimpleLoginHandler(pwin, conn, username, password);
        }

        /// <summary>
        /// Method GetLoginHandler liefert einen <see cref="ILoginHandler"/> über die Werte:
        /// <see cref="IParentWindow"/>, <see cref="DMSConnection"/> und einen SimpleMode als Bool
        /// </summary>
        /// <param name="pwin">Instance einer AppWindow</param>
        /// <param name="conn">Connection <see cref="DMSConnection"/> </param>
        /// <param name="simpleMode">Satte im Standard mit false</param>
        /// <returns>liefert ein <see cref="ILoginHandler"/></returns>
        public static ILoginHandler GetLoginHandler(IParentWindow pwin, DMSConnection conn, bool simpleMode = false)
        {
            // simpleMode wins over the connection type and gives a handler that never shows UI.
            if (simpleMode)
            {
                return new SimpleModeLoginHandler();
            }
            if (conn is PACConnection)
            {
                return new PACLoginHandler(pwin, conn);
            }
            if (conn is ServerConnection)
            {
                return new DMSLoginHandler(pwin, conn);
            }
            // Connection types other than PAC and server give null. DropCredentials copes with
            // that, but PerformLogin and ChangePassword pass the null on to LoginHelper.
            return null;
        }

        public static bool? PerformLogin(IParentWindow pwin, DMSConnection conn, bool simpleMode, ref bool byAutoConnect, bool supressLoginFailed, out string loginFailedMessage)
        {
            ILoginHandler lh = GetLoginHandler(pwin, conn, simpleMode);
            // The suppress flag is set before the login runs, because LoginFailed reads it while
            // the login is in progress.
            if(lh is CredentialsLoginHandlerBase clhb)
            {
                clhb.SupressLoginFailed = supressLoginFailed;
            }
            bool? res = new LoginHelper(conn, lh).PerformLogin(ref byAutoConnect);
            // The message is read after the login. It is set only by handlers built on
            // CredentialsLoginHandlerBase, and for all others it is null.
            if (lh is CredentialsLoginHandlerBase clhb2)
            {
                loginFailedMessage = clhb2.LoginFailedMessage;
            }
            else
            {
                loginFailedMessage = null;
            }
            return res;
        }

        /// <summary>
        /// A throwaway handler without a window is created just to run its credential clean-up. For
        /// server connections this deletes the entry in the secure store.
        /// </summary>
        public static void DropCredentials(DMSConnection conn)
        {
            (GetLoginHandler(null, conn) as CredentialsLoginHandlerBase)?.DropCredentials();
        }

        public static bool? ChangePassword(IParentWindow pwin, DMSConnection conn)
        {
            return new LoginHelper(conn, GetLoginHandler(pwin, conn)).ChangePassword();
        }

        /// <summary>
        /// Class SimpleLoginHandler meldet mit fest übergebenem Username und Password an.
        /// </summary>
        private sealed class SimpleLoginHandler : CredentialsLoginHandlerBase
        {
            private string _username;
            private string _password;
            private bool _loginFailed;
            private ILoginHandler _loginHandler;

            /// <summary>
            /// Constructor SimpleLoginHandler setzt die Werte <see cref="IParentWindow"/>, <see cref="DMSConnection"/>, Username und Password.
            /// </summary>
            /// <param name="pwin">ist eine IParentWindow</param>
            /// <param name="conn">ist eine<see cref="DMSConnection"/></param>
            /// <param name="username">Username als String</param>
            /// <param name="password">Password als String</param>
            public SimpleLoginHandler(IParentWindow pwin, DMSConnection conn, string username, string password) : base(pwin, conn)
            {
                _username = username;
                _password = password;
                _loginFailed = false;
                // An inner DMS handler is kept only so that password changes show the DMS dialog.
                // Credentials themselves never come from it.
                _loginHandler = new DMSLoginHandler(pwin, conn);
            }

            /// <summary>
            /// Method ChangePassword wird an den <see cref="DMSLoginHandler"/> weitergegeben.
            /// </summary>
            public override bool ChangePassword(bool currentUser, string username, ref string oldPassword, out string newPassword)
            {
                return _loginHandler.ChangePassword(currentUser, username, ref oldPassword, out newPassword);
            }

            /// <summary>
            /// Method GetCredentials liefert die übergebenen Werte, solange kein Login fehlgeschlagen ist.
            /// </summary>
            public override bool GetCredentials(GetCredentialsParams para, ref string username, out string password, out bool showSaveCredentials)
            {
                showSaveCredentials = false;
                // After a failure the fixed credentials are refused, so a retry loop stops instead
                // of resending the same wrong password.
                if (_loginFailed)
                {
                    password = string.Empty;
                    return false;
                }
                username = _username;
                password = _password;
                return true;
            }

            public override void LoginSucceeded()
            {
                base.LoginSucceeded();
                // Clearing the flag after success lets the fixed credentials be handed out again
                // for a later login.
                _loginFailed = false;
            }

            public override void LoginFailed(bool removeCredentials, bool showLine, string message)
            {
                // The flag is set before the base call, so it is already in place even if the base
                // error box blocks.
                _loginFailed = true;
                base.LoginFailed(removeCredentials, showLine, message);
            }
        }

        /// <summary>
        /// Class SimpleModeLoginHandler liefert einen ILoginHandler
        /// </summary>
        private sealed class SimpleModeLoginHandler : ILoginHandler
        {
            /// <summary>
            /// Constructor ohne Parameter
            /// </summary>
            public SimpleModeLoginHandler()
            {

            }

            /// <summary>
            /// liefert die ProtuctVersion 
            /// </summary>
            public string ProductVersion
            {
                get { return UtilityFunctions.ApplicationVersion; }
            }

            /// <summary>
            /// Change password bool, Change Password erfolgreich oder nicht.
            /// </summary>
            /// <param name="currentUser">Ist der ChangePassword auf dem Aktuellen User</param>
            /// <param name="username">Welchen usernamen soll gesucht werden, wenn null im aktuellen User</param>
            /// <param name="oldPassword">Das alte Password</param>
            /// <param name="errorMessage">error Message oder null</param>
            /// <returns></returns>
            public bool ChangePassword(bool currentUser, string username, ref string oldPassword, out string errorMessage)
            {
                errorMessage = null;
                return false;
            }

            /// <summary>
            /// Method Change successful.
            /// </summary>
            public void ChangePasswordSucceeded()
            {

            }

            /// <summary>
            /// Method GetCredentials liefert die GetCredentials von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="para">Params über <see cref="GetCredentialsParams"/></param>
            /// <param name="username">Username</param>
            /// <param name="password">Passwort</param>
            /// <param name="showSaveCredentials">Schaltet das anzeigen der DialogPage an bzw. aus.</param>
            /// <returns></returns>
            public bool GetCredentials(GetCredentialsParams para, ref string username, out string password, out bool showSaveCredentials)
            {
                password = null;
                showSaveCredentials = false;
                return false;
            }
            /// <summary>
            /// Method GetSecondFactor liefert die GetSecondFactor von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="para">Params über <see cref="GetSecondFactorParams"/></param>
            /// <param name="newPass">NeuesPassword</param>
            /// <param name="scheduleTrusting">ScheduleTrusting</param>
            /// <returns></returns> 
            public bool GetSecondFactor(GetSecondFactorParams para, out string newPass, out bool scheduleTrusting)
            {
                newPass = null;
                scheduleTrusting = false;
                return false;
            }

            /// <summary>
            /// Method InitSecondFactor liefert die InitSecondFactor von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="para">Params über <see cref="GetSecondFactorParams"/></param>
            /// <param name="info">Params über <see cref="SecondFactorInfo"/></param>
            /// <param name="newPass">Code</param>
            /// <returns></returns> 
            public bool InitSecondFactor(GetSecondFactorParams para, SecondFactorInfo info, out string newPass)
            {
                newPass = null;
                return false;
            }

            /// <summary>
            /// Method LoginFailed liefert die LoginFailed von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="removeCredentials">Boolean</param>
            /// <param name="invalidCredentials"> Boolean</param>
            /// <param name="message">string der verwentet wird.</param>
            public void LoginFailed(bool removeCredentials, bool invalidCredentials, string message)
            {
                // nothing to do in SimpleMode
            }

            /// <summary>
            /// Method LoginSucceeded liefert die LoginSucceeded von <see cref="ILoginHandler"/>
            /// </summary>
            public void LoginSucceeded()
            {
                // nothing to do in SimpleMode
            }

            /// <summary>
            /// Method PerformBackgroundAction führt die Func ohne Progress Dialog aus.
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="caption">Der name des Hintergrund Jobs.</param>
            /// <param name="progressWindow">bool, wird im SimpleMode nicht ausgewertet.</param>
            /// <param name="func">Func, Datenauswertung im Hintergrund.</param>
            /// <returns></returns>
            public T PerformBackgroundAction<T>(string caption, bool progressWindow, Func<IProgressStatus, T> func)
            {
                // The work runs at once on the calling thread with a progress sink that does
                // nothing. The caption and progressWindow are ignored.
                return func(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance);
            }
            /// <summary>
            /// Method Question liefert die Question von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="message">string für den question Text</param>
            /// <returns></returns>
            public bool Question(string message)
            {
                return false;
            }

            /// <summary>
            /// Method QuestionCancel liefert die QuestionCancel von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="message">string für die message</param>
            /// <param name="valueCancel">out bool ValueCancle</param>
            /// <returns></returns>
            public bool QuestionCancel(string message, out bool valueCancel)
            {
                // Every question counts as cancelled in simple mode.
                valueCancel = true;
                return false;
            }

            /// <summary>
            /// Method ShowChangePasswordError liefert die ShowChangePasswordError von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="errorMessage">errorMessage für die message</param>
            /// <param name="policy">Password Policy</param>
            public void ShowChangePasswordError(string errorMessage, UserManagementPasswordPolicy policy = null)
            {

            }

            /// <summary>
            /// Method ShowError liefert die ShowError von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="message">error string als message anzeigen</param>
            public void ShowError(string message)
            {
                
            }

            /// <summary>
            /// Method ShowInfo liefert die ShowInfo von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="message">Info auf ein string setzen</param>
            public void ShowInfo(string message)
            {
                
            }
        }

        /// <summary>
        /// Method LoginHandling liefert die ILoginHandler für PAC
        /// </summary>
        private sealed class PACLoginHandler : CredentialsLoginHandlerBase
        {
            /// <summary>
            /// Constructor PACLoginHandler auf pwin -> <see cref="IParentWindow"/>, auf conn -> <see cref="DMSConnection"/>.
            /// </summary>
            /// <param name="pwin">ist eine IParentWindow</param>
            /// <param name="conn">ist eine<see cref="DMSConnection"/></param>
            public PACLoginHandler(IParentWindow pwin, DMSConnection conn) : base(pwin, conn)
            {

            }

            /// <summary>
            /// Method ChangePassword, liefert einen Bool value wenn, oldPassword alter passwort und newPassword dem neuen Passwort setzt.
            /// </summary>
            /// <param name="currentUser">Bool</param>
            /// <param name="username">Username als String</param>
            /// <param name="oldPassword">Alter Passwort als Ref</param>
            /// <param name="newPassword">new Passwort als Out</param>
            /// <returns></returns>
            public override bool ChangePassword(bool currentUser, string username, ref string oldPassword, out string newPassword)
            {
                // MessageBox in Main Thread
                if (Pwin != null && Pwin.InvokeRequired)
                {
                    string oldPass = oldPassword;
                    string newPass = null;
                    var res = Pwin.Invoke(() =>
                    {
                        return ChangePassword(currentUser, username, ref oldPass, out newPass);
                    });
                    newPassword = newPass;
                    return res;
                }

                newPassword = null;
                bool isPac = CurrentConnection is PACConnection;
                ChangePasswordModel cpasm = new ChangePasswordModel(CurrentConnection.Name, null, oldPassword, isPac, true, true);

                ChangePasswordDialog chaD = new ChangePasswordDialog() { DataContext = cpasm };
                // Any result other than true, including null from closing the window, counts as
                // cancel and leaves newPassword null.
                if (Pwin.HostDialog(chaD) != true)
                {
                    return false;
                }

                oldPassword = cpasm.OldPassword;
                newPassword = cpasm.NewPassword;
                return true;
            }

            /// <summary>
            /// Method GetCredentials liefert die GetCredentials von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="para">Params über <see cref="GetCredentialsParams"/></param>
            /// <param name="username">Username</param>
            /// <param name="password">Password</param>
            /// <param name="showSaveCredentials">Schaltet das anzeigen der DialogPage an bzw. aus.</param>
            /// <returns></returns>
            public override bool GetCredentials(GetCredentialsParams para, ref string username, out string password, out bool showSaveCredentials)
            {
                // MessageBox in Main Thread
                if (Pwin != null && Pwin.InvokeRequired)
                {
                    string user = username;
                    string pass = null;
                    bool save = false;
                    var res = Pwin.Invoke(() =>
                    {
                        return GetCredentials(para, ref user, out pass, out save);
                    });
                    username = user;
                    password = pass;
                    showSaveCredentials = save;
                    return res;
                }

                showSaveCredentials = false;
                // The user name is cleared and never filled again, so PAC credentials return only
                // a password.
                username = null;
                password = null;
                AskPasswordModel apm = new AskPasswordModel()
                {
                    Caption = tr._("PASSWORDDIALOG.CAPTION_GET_CREDENTIALS"),
                    Message = tr._("PASSWORDDIALOG.SHOW_GET_CREDENTIALS_MESSAGE"),
                    ShowPasswordUnprotect = true,
                    ShowSavePassword = false
                };

                AskPassword ap = new AskPassword() { DataContext = apm };
                // The HostDialog result is ignored. Only apm.Result == true counts as success, and
                // both false and null return false.
                Pwin.HostDialog(ap);

                if (apm.Result == true)
                {
                    password = apm.Password;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Method LoginFailed liefert die LoginFailed von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="removeCredentials">Boolean</param>
            /// <param name="invalidCredentials"> Boolean</param>
            /// <param name="message">string der verwentet wird.</param>
            public override void LoginFailed(bool removeCredentials, bool invalidCredentials, string message)
            {
                // This looks for the PAC system entry whose content connection is this connection.
                SystemConnection h = ConnectionManager.GetPACS().FirstOrDefault<SystemConnection>((SystemConnection c) => c.ContentConnection == base.CurrentConnection);
                // When that entry exists and credentials are to be removed, the user is asked
                // whether to remove the whole connection. In that case the base handling is
                // skipped, so no error box is shown, LoginFailedMessage is not set, and
                // DropCredentials is not called.
                if (h != null && removeCredentials)
                {
                    if (Message.Question(base.Pwin, tr._("DMSVIEWFORM.SHOW_LOGIN_ON_PAC_HAS_FAILED_QUESTION", new object[] { message })) == MessageBoxResult.Yes)
                    {
                        ConnectionManager.RemoveConnection(h, false);
                    }
                    return;
                }
                base.LoginFailed(removeCredentials, invalidCredentials, message);
            }
        }

        /// <summary>
        /// Method LoginHandling liefert die ILoginHandler für DMS
        /// </summary>
        private sealed class DMSLoginHandler : CredentialsLoginHandlerBase
        {
            private AskPasswordModel apm;

            private string CredentialName { get; }

            /// <summary>
            /// Constructor DMSLoginHandler auf pwin -> <see cref="IParentWindow"/>, auf conn -> <see cref="DMSConnection"/>.
            /// </summary>
            /// <param name="pwin">ist eine IParentWindow</param>
            /// <param name="conn">ist eine<see cref="DMSConnection"/></param>
            public DMSLoginHandler(IParentWindow pwin, DMSConnection conn) : base(pwin, conn)
            {
                if (conn is CloudConnection cloud)
                {
                    // Cloud connections are keyed by the client id alone, so every cloud
                    // connection with the same client id reads and writes the same stored
                    // credential entry.
                    CredentialName = string.Format("DMS_CLOUD_{0}", cloud.ClientId.GetHashCode());
                    return;
                }
                // Server connections are keyed by the hash of name and URI joined together, so
                // renaming a connection or changing its URI points it at a different store entry
                // and the old saved entry is no longer read.
                CredentialName = string.Format("DMS_SERVER_{0}", (conn.Name + conn.Uri).GetHashCode());
            }

            /// <summary>
            /// Method ChangePassword, liefert einen Bool value wenn, oldPassword alter passwort und newPassword dem neuen Passwort setzt.
            /// </summary>
            /// <param name="currentUser">Bool</param>
            /// <param name="username">Username als String</param>
            /// <param name="oldPassword">Alter Passwort als Ref</param>
            /// <param name="newPassword">new Passwort als Out</param>
            /// <returns></returns>
            public override bool ChangePassword(bool currentUser, string username, ref string oldPassword, out string newPassword)
            {
                // MessageBox in Main Thread
                if (Pwin != null && Pwin.InvokeRequired)
                {
                    string oldPass = oldPassword;
                    string newPass = null;
                    var res = Pwin.Invoke(() =>
                    {
                        return ChangePassword(currentUser, username, ref oldPass, out newPass);
                    });
                    newPassword = newPass;
                    return res;
                }

                newPassword = null;

                // Null means the configuration or its permission list is missing. In that case the
                // dialog is still shown and treated as not forced, since only an explicit true
                // blocks the last constructor flag.
                bool? mustChange = CurrentConnection.Configuration?.Permissions?.Contains("must_change_password");
                if (!mustChange.HasValue)
                {
                    Logging.WriteDebug(CurrentConnection.Configuration != null ? "ChangePassword: configuration without permissions" : "ChangePassword: connection without configuration");
                }

                // When the server demands a password change, the last flag is false. The other
                // flags differ from the PAC variant, which passes no user name and marks the
                // change as PAC.
                ChangePasswordModel cpasm = new ChangePasswordModel(CurrentConnection.Name, username, oldPassword, false, false, mustChange != true);


                ChangePasswordDialog chaD = new ChangePasswordDialog() { DataContext = cpasm };
                if (Pwin.HostDialog(chaD) != true)
                {
                    return false;
                }

                oldPassword = cpasm.OldPassword;
                newPassword = cpasm.NewPassword;
                return true;
            }

            /// <summary>
            /// Method GetCredentials liefert die GetCredentials von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="para">Params über <see cref="GetCredentialsParams"/></param>
            /// <param name="username">Username</param>
            /// <param name="password">Password</param>
            /// <param name="showSaveCredentials">Schaltet das anzeigen der DialogPage an bzw. aus.</param>
            /// <returns></returns>
            public override bool GetCredentials(GetCredentialsParams para, ref string username, out string password, out bool showSaveCredentials)
            {
                // MessageBox in Main Thread
                if (Pwin != null && Pwin.InvokeRequired)
                {
                    string user = username;
                    string pass = null;
                    bool save = false;
                    var res = Pwin.Invoke(() =>
                    {
                        return GetCredentials(para, ref user, out pass, out save);
                    });
                    username = user;
                    password = pass;
                    showSaveCredentials = save;
                    return res;
                }

                showSaveCredentials = false;
                password = null;

                string typeMsg = "";
                if (CurrentConnection is CloudConnection)
                {
                    typeMsg = "Cloud connection on ";
                }
                else if (CurrentConnection is ServerConnection)
                {
                    typeMsg = "Server connection on ";
                }
                typeMsg += CurrentConnection.Name;

                // RENEW_LOGINTICKET takes priority over SAVE_CREDENTIALS. It uses the CreateUser
                // dialog with its own local model, so the apm field stays untouched and
                // LoginSucceeded will not save anything for this path.
                if (para.HasFlag(GetCredentialsParams.RENEW_LOGINTICKET))
                {
                    if (string.IsNullOrEmpty(username))
                    {
                        username = Environment.UserName;
                    }

                    CreateUserModel apm = new CreateUserModel
                    {
                        UserName = username,
                        ShowSaveCrendialts = para.HasFlag(GetCredentialsParams.SAVE_CREDENTIALS),
                        SaveCredentials = true,
                    };

                    CreateUser ap = new CreateUser() { DataContext = apm };
                    Pwin.HostDialog(ap);

                    if (apm.Result == true)
                    {
                        password = apm.Password;
                        username = apm.UserName;
                        // Saving is reported only when the checkbox was both shown and ticked.
                        // SaveCredentials starts as true, so if the box is shown and left alone,
                        // saving is reported.
                        showSaveCredentials = apm.ShowSaveCrendialts && apm.SaveCredentials;
                        return true;
                    }
                    return false;
                }
                else if (para.HasFlag(GetCredentialsParams.SAVE_CREDENTIALS))
                {
                    apm = new AskPasswordModel();
                    apm.Caption = tr._("DMSVIEWFORM.SERVERLOGIN");
                    apm.Message = typeMsg;
                    apm.ShowUsername = true;
                    apm.ShowSavePassword = true;
                    apm.SavePassword = false;

                    if (!string.IsNullOrEmpty(username))
                    {
                        apm.Username = username;
                    }
                    else
                    {
                        apm.Username = Environment.UserName;
                    }

                    AskPassword ap = new AskPassword() { DataContext = apm };
                    // Without a parent window the dialog is shown on its own as a modal window.
                    if (Pwin != null)
                    {
                        Pwin.HostDialog(ap);    
                    }
                    else
                    {
                        ap.ShowDialog();    
                    }
                    

                    // As below, only an explicit false cancels, and a null Result is treated as
                    // confirmation.
                    if (apm.Result == false)
                    {
                        return false;
                    }

                    username = apm.Username;
                    password = apm.Password;
                    showSaveCredentials = apm.SavePassword;
                    return true;
                }
                else if (!para.HasFlag(GetCredentialsParams.OBTAIN_FROM_STORE))
                {
                    // try from secure store
                    var cred = CredHandling.ReadCredential(CredentialName);
                    if (cred != null)
                    {
                        username = cred.UserName;
                        password = cred.Password;
                        return true;
                    }
                }
                apm = new AskPasswordModel();
                apm.Caption = tr._("DMSVIEWFORM.SERVERLOGIN");
                apm.Message = typeMsg;
                apm.ShowUsername = true;
                // The save checkbox is offered on exactly the same condition under which the store
                // was tried above. LoginSucceeded relies on this flag to decide whether it may
                // write or delete the stored entry.
                apm.ShowSavePassword = !para.HasFlag(GetCredentialsParams.OBTAIN_FROM_STORE);
                apm.SavePassword = false;

                if (!string.IsNullOrEmpty(username))
                {
                    apm.Username = username;
                }
                else
                {
                    apm.Username = Environment.UserName;
                }

                {
                    AskPassword ap = new AskPassword() { DataContext = apm };
                    if (Pwin != null)
                    {
                        Pwin.HostDialog(ap);    
                    }
                    else
                    {
                        ap.ShowDialog();    
                    }
                }

                // Only an explicit false counts as cancel. A null Result falls through and returns
                // the dialog fields as they are.
                if (apm.Result == false)
                {
                    return false;
                }

                username = apm.Username;
                password = apm.Password;

                return true;
            }

            /// <summary>
            /// Method Login successful Credentiallscheck
            /// </summary>
            public override void LoginSucceeded()
            {
                // The apm field is set only when a password dialog was shown, so a login that used
                // stored credentials never rewrites or deletes the store here. ShowSavePassword
                // tells whether the user was offered the save checkbox at all.
                if(apm != null && apm.ShowSavePassword == true)
                {
                    if (apm.SavePassword == true)
                    {
                        // Stored at LocalMachine persistence under CredentialName. A null password
                        // is stored as an empty string.
                        CredHandling.WriteCredential(CredentialName, apm.Username, apm.Password ?? string.Empty, CredHandling.CredentialPersistence.LocalMachine);
                    }
                    else
                    {
                        if (CredHandling.HasSavedCredential(CredentialName))
                        {
                            // The user was offered saving and declined, so any earlier saved entry
                            // is removed to match that choice.
                            CredHandling.DeleteCredential(CredentialName);
                        }
                    }
                    // Cleared so that a later LoginSucceeded or LoginFailed on this same handler
                    // does not act on a dialog from an earlier attempt.
                    apm = null; 
                }
                base.LoginSucceeded();
            }

            public override void LoginFailed(bool removeCredentials, bool invalidCredentials, string message)
            {
                // The base call runs first, so with removeCredentials it reaches DropCredentials,
                // which also deletes the stored entry, before the block below looks at the store.
                base.LoginFailed(removeCredentials, invalidCredentials, message);

                // A failed login after a shown dialog removes the saved entry, so a rejected
                // password is not offered from the store on the next attempt.
                if (apm != null)
                {
                    if (CredHandling.HasSavedCredential(CredentialName))
                    {
                        CredHandling.DeleteCredential(CredentialName);
                    }
                    apm = null;
                }

            }

            public override void DropCredentials()
            {
                base.DropCredentials();

                if (CredHandling.HasSavedCredential(CredentialName))
                {
                    CredHandling.DeleteCredential(CredentialName);
                }
            }
        }


        /// <summary>
        ///  ILoginHandler Basis für PAC und DMS
        /// </summary>
        private abstract class CredentialsLoginHandlerBase : ILoginHandler
        {
            private DMSConnection _currentConnection;
            private IParentWindow _pwin;
            private bool _supressLoginFailed;
            private string _loginFailedMessage;

            /// <summary>
            /// Seconds per day; the policy message divides MinLifetime by a 24th of it, so a MinLifetime of
            /// 172800 (two days) is shown as 48 hours.
            /// </summary>
            private static ulong DS_PACKAGE_EXPIRATION = 86400L;

            protected DMSConnection CurrentConnection { get => _currentConnection; set => _currentConnection = value; }

            protected IParentWindow Pwin { get => _pwin; set => _pwin = value; }

            /// <summary>
            /// liefert die ProtuctVersion 
            /// </summary>
            public string ProductVersion
            {
                get { return UtilityFunctions.ApplicationVersion; }
            }

            public bool SupressLoginFailed { get => _supressLoginFailed; set => _supressLoginFailed = value; }
            public string LoginFailedMessage { get => _loginFailedMessage; private set => _loginFailedMessage = value; }

            /// <summary>
            /// Constructor CredentialsLoginHandlerBase setzt die Werte, pwin -> <see cref="IParentWindow"/>, conn -> <see cref="DMSConnection"/> 
            /// </summary>
            /// <param name="pwin">ist eine IParentWindow</param>
            /// <param name="conn">ist eine<see cref="DMSConnection"/></param>
            public CredentialsLoginHandlerBase(IParentWindow pwin, DMSConnection conn)
            {
                Pwin = pwin;
                CurrentConnection = conn;
            }

            /// <summary>
            /// Method ChangePasswordSucceeded verwirft die Credentials und zeigt eine Info an.
            /// </summary>
            public virtual void ChangePasswordSucceeded()
            {
                // The old credentials, including a saved store entry in the DMS handler, are
                // dropped before the info is shown, because they no longer match the server.
                DropCredentials();
                Message.Info(Pwin, tr._("CHANGE_PASSWORD_SUCCEEDED"));
            }

            /// <summary>
            /// Method ChangePassword von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="currentUser">Bool</param>
            /// <param name="username">Username als String</param>
            /// <param name="oldPassword">Alter Passwort als Ref</param>
            /// <param name="newPassword">new Passwort als Out</param>
            /// <returns></returns>
            public abstract bool ChangePassword(bool currentUser, string username, ref string oldPassword, out string newPassword);

            /// <summary>
            /// Method GetCredentials von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="para">Params über <see cref="GetCredentialsParams"/></param>
            /// <param name="username">Username</param>
            /// <param name="password">Password</param>
            /// <param name="showSaveCredentials">SchowSaveCreadentials</param>
            /// <returns></returns>
            public abstract bool GetCredentials(GetCredentialsParams para, ref string username, out string password, out bool showSaveCredentials);

            /// <summary>
            /// Method LoginFailed liefert die LoginFailed von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="removeCredentials">removeCredentials als bool</param>
            /// <param name="showLine">schowLine als bool</param>
            /// <param name="message">message als string</param>
            public virtual void LoginFailed(bool removeCredentials, bool showLine, string message)
            {
                // Credentials are dropped before the message is handled, so a subclass
                // DropCredentials such as the store deletion runs in every removeCredentials case.
                if (removeCredentials == true)
                {
                    DropCredentials();
                }
                // With showLine set, the message is only stored for the caller through
                // PerformLogin and is never shown in a box.
                if (showLine)
                {
                    LoginFailedMessage = message;
                    return;
                    
                }
                {
                    LoginFailedMessage = null;
                    // Without showLine, a box is shown unless it is suppressed or the message is
                    // empty. A suppressed message is kept in LoginFailedMessage instead, and an
                    // empty one is stored as it is.
                    if (SupressLoginFailed == false && !string.IsNullOrEmpty(message))
                    {
                        Message.ErrorBox(Pwin, message);
                    }
                    else
                    {
                        LoginFailedMessage = message;
                    }
                }
                
            }

            /// <summary>
            /// Method LoginSucceeded
            /// </summary>
            public virtual void LoginSucceeded()
            {
               
            }

            /// <summary>
            /// Method PerformBackgroundAction liefert ein BackGroundAction vom typ <see cref="IProgressStatus"/>.
            /// Auf dem caption wird ein Job mit Progress ausgeführt.
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <param name="caption">string</param>
            /// <param name="progressWindow">bool</param>
            /// <param name="func">func vom typ <see cref="IProgressStatus"/></param>
            /// <returns>liefer den calss typ <see cref="IProgressStatus"/> als func</returns>
            public T PerformBackgroundAction<T>(string caption, bool progressWindow, Func<IProgressStatus, T> func)
            {
                // The application window from WindowManager is the host here, not Pwin, so this
                // works even when the handler was built with a null parent window.
                var appWindow = Singleton<WindowManager, WindowManager>.Instance.GetAppWindow();
                if (appWindow != null && appWindow.InvokeRequired)
                {
                    // The whole call is marshalled to the UI thread, because the progress window
                    // is created there. The result is returned through Invoke.
                    return appWindow.Invoke(() => { return PerformBackgroundAction<T>(caption, progressWindow, func); });
                }

                // Without an application window, the work runs synchronously on the calling thread
                // with a progress sink that does nothing.
                if (appWindow == null)
                {
                    return func(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance);
                }

                // Both branches are modal. progressWindow only adds the visible progress display.
                if (progressWindow == true)
                {
                    return ProgressWrapper.RunJob<T>(appWindow, caption, (IProgressParentWindow host) => {
                        return func(host.Progress);
                        
                    }, ProgressWindow.Options.ShowProgress | ProgressWindow.Options.Modal);
                }

                return ProgressWrapper.RunJob<T>(appWindow, caption, (IProgressParentWindow host) => {
                    return func(host.Progress);
                }, ProgressWindow.Options.Modal);
            }

            /// <summary>
            /// Method Question liefert die Question von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="message">string für den question Text</param>
            /// <returns></returns>
            public bool Question(string message)
            {
                return  Message.Question(Pwin, message) == MessageBoxResult.Yes;
            }

            /// <summary>
            /// Method QuestionCancel liefert die QuestionCancel von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="message">string für die message auf der Dialog Page</param>
            /// <param name="valueCancel">out bool, gibt den Wert auf die Dialog Page aus</param>
            /// <returns>Gibt wird auf der aufrufenden Function als Datenmenge in If-Statement ausgewertet.
            /// Wenn Yes, return true, wen No, return false und wenn der Wert eingeschaltet ist, return true, als out oder cancel.</returns>
            public bool QuestionCancel(string message, out bool valueCancel)
            {
                // Every result other than Yes or No, such as Cancel or closing the box, sets
                // valueCancel and returns false. So false on its own does not separate No from
                // Cancel.
                valueCancel = false;
                var dialogResult = Message.QuestionCancel(Pwin, MessageBoxImage.Question, message);
                
                if (dialogResult == MessageBoxResult.No)
                {
                    return false;
                }
                else if (dialogResult == MessageBoxResult.Yes)
                {
                    return true;
                }
                
                {
                    valueCancel = true;
                    return false;
                }
            }

            /// <summary>
            /// Method ShowError liefert die ShowError von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="message">error string als message anzeigen</param>
            public void ShowError(string message)
            {
                Message.ErrorBox(Pwin, message);
            }

            /// <summary>
            /// Method ShowChangePasswordError liefert die ShowChangePasswordError von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="errorMessage">errorMessage für die message</param>
            /// <param name="policy">Password Policy</param>
            public void ShowChangePasswordError(string errorMessage, UserManagementPasswordPolicy policy = null)
            {
                // Unlike the other dialog methods, this one does not check Pwin for null before
                // InvokeRequired.
                if (Pwin.InvokeRequired)
                {
                    Pwin.Invoke(() =>
                    {
                        ShowChangePasswordError(errorMessage, policy);
                    });
                    return;
                }
                SimpleTaskDialogModel stdm = new SimpleTaskDialogModel(tr._("LOGINDIALOGN.PASSWORD_POLICY")) {
                    CheckBoxVisible = false,
                    ButtonText = tr._("OK"),
                };
                stdm.AddControl(new SimpleTaskHTMLLabel()
                {
                    Text = tr._("PASSWORD_POLICY_VIOLATION"),
                    Description = BuildChangePasswordMessage(policy, errorMessage)
                });

                SimpleTaskDialog std = new SimpleTaskDialog()
                {
                    DataContext = stdm
                };
                Pwin.HostDialog(std);
            }

            /// <summary>
            /// Method BuildChangePasswordMessage liefert eine string auf die Message für die <see cref="UserManagementPasswordPolicy"/> für die MinLenght, MaxLenght, MinLifetime und die 4 Charatertypen.
            /// </summary>
            /// <param name="policy"></param>
            /// <param name="message"></param>
            /// <returns></returns>
            private string BuildChangePasswordMessage(UserManagementPasswordPolicy policy, string message)
            {
                // Without a policy, the raw message is returned unformatted.
                if(policy == null)
                {
                    return message;
                }

                // This tracks whether any rule was listed. If none was, the HTML built so far is
                // thrown away and the plain message is returned instead.
                bool anyPolicy = false;

                string strMsg = string.Empty;
                if (!string.IsNullOrEmpty(message))
                {
                    // The message is inserted into the HTML without escaping, so any markup it
                    // contains is rendered.
                    strMsg += "<b>" + message + "</b><br><br>";
                }

                strMsg += "To fullfil your password policy you have to provide a password with:<br>";

                strMsg += "<ul>";

                // A zero or negative limit is treated as not set and is left out of the list.
                if (policy.MinLength > 0)
                {
                    strMsg += "<li> " + tr._("PASSWORD_POLICY_MIN_LENGTH") + " ";
                    strMsg += "<b>" + policy.MinLength.ToString() + " ";
                    strMsg += "</b> " + tr._("PASSWORD_POLICY_MIN_OR_MAX_LENGTH") + "</li>";
                    anyPolicy = true;
                }

                if (policy.MaxLength > 0)
                {
                    strMsg += "<li> " + tr._("PASSWORD_POLICY_MAX_LENGTH") + " ";
                    strMsg += "<b>" + policy.MaxLength.ToString() + " ";
                    strMsg += "</b> " + tr._("PASSWORD_POLICY_MIN_OR_MAX_LENGTH") + "</li>";
                    anyPolicy = true;
                }

                if (policy.MinLifetime > 0)
                {
                    ulong hours = policy.MinLifetime / (DS_PACKAGE_EXPIRATION / 24);
                    strMsg += "<li>" + tr._("PASSWORD_POLICY_MIN_LIFETIME") + " ";
                    strMsg += "<b>" + hours.ToString() + " ";
                    strMsg += "</b> " + tr.P_("DATE_UNIT_HOUR", "DATE_UNIT_HOURS", (long)hours) + "</li>";
                    anyPolicy = true;
                }

                // A requirement of one character type says nothing, so it is listed only from two
                // types upward.
                if (policy.MinCharTypes > 1)
                {
                    strMsg += "<li>" + tr._("PASSWORD_POLICY_COMBIN_CHARS") + " ";
                    strMsg += "<b>" + policy.MinCharTypes.ToString() + " ";
                    strMsg += "</b> of these<ul>";
                    strMsg += "<li> ";
                    strMsg += "<li>" + tr._("PWID_LOWERCASE") + "</li>";
                    strMsg += "<li>" + tr._("PWID_UPPERCASE") + "</li>";
                    strMsg += "<li>" + tr._("PWID_NUMERIC") + "</li>";
                    strMsg += "<li>" + tr._("PWID_SPECIAL") + "</li>";
                    strMsg += "</ul></li>";
                    anyPolicy = true;
                }

                strMsg += "</ul>";

                if (!anyPolicy)
                {
                    return message;
                }

                return strMsg;
            }

            /// <summary>
            /// Method ShowInfo liefert die ShowInfo von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="message">Info auf ein string Message anzeigen</param>
            public void ShowInfo(string message)
            {
                Message.Info(Pwin, message);
            }

            /// <summary>
            /// Method DropCredentials
            /// </summary>
            public virtual void DropCredentials()
            {

            }

            /// <summary>
            /// Method GetSecondFactor liefert die GetSecondFactor von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="para">Params über <see cref="GetSecondFactorParams"/></param>
            /// <param name="newPass">NeuesPassword</param>
            /// <param name="scheduleTrusting">ScheduleTrusting</param>
            /// <returns></returns> 
            public virtual bool GetSecondFactor(GetSecondFactorParams para, out string newPass, out bool scheduleTrusting)
            {
                newPass = null;
                scheduleTrusting = false;
                // A null parent window means no dialog can be shown, so the second factor counts
                // as not provided.
                if (Pwin == null)
                {
                    return false;
                }
                // The method is re-entered on the UI thread. The out values are copied from locals
                // because the lambda cannot capture out parameters.
                if (Pwin.InvokeRequired)
                {
                    string pass = null;
                    bool trusting = false;
                    var res = Pwin.Invoke(() => {
                        return GetSecondFactor(para, out pass, out trusting);
                    });
                    newPass = pass;
                    scheduleTrusting = trusting;
                    return res;
                }

                AskTwoFactorModel apm = new AskTwoFactorModel();

                apm.TrustDevice = false;
                // The trust-device option can be ticked only when the server sent
                // CAN_TRUST_DEVICE. It always starts unticked.
                apm.CanTrustDevice = para.HasFlag(GetSecondFactorParams.CanTrustDevice);
                apm.Code = string.Empty;

                AskTwoFactor ap = new AskTwoFactor() { DataContext = apm };
                Pwin.HostDialog(ap);

                // Only an explicit false cancels. A null Result returns the entered code, which
                // may be empty.
                if (apm.Result == false)
                {
                    return false;
                }
                newPass = apm.Code;
                scheduleTrusting = apm.TrustDevice;
                return true;
            }

            /// <summary>
            /// Method InitSecondFactor liefert die InitSecondFactor von <see cref="ILoginHandler"/>
            /// </summary>
            /// <param name="para">Params über <see cref="GetSecondFactorParams"/></param>
            /// <param name="info">Params über <see cref="SecondFactorInfo"/></param>
            /// <param name="newPass">Code</param>
            /// <returns></returns>
            public virtual bool InitSecondFactor(GetSecondFactorParams para, SecondFactorInfo info, out string newPass)
            {
                newPass = null;
                if (Pwin == null)
                {
                    return false;
                }
                // The same UI-thread re-entry as in GetSecondFactor.
                if (Pwin.InvokeRequired)
                {
                    string pass = null;
                    var res = Pwin.Invoke(() => {
                        return InitSecondFactor(para, info, out pass);
                    });
                    newPass = pass;
                    return res;
                }
                    
                InitTwoFactorModel both = new InitTwoFactorModel();

                both.Code = string.Empty;
                both.Server = CurrentConnection.Name;
                // The key, URL and user details come from the server's SecondFactorInfo and are
                // passed through for the setup dialog to display.
                both.Key = info.Key;
                both.Url = info.Url;
                both.UserName = info.UserName;
                both.UserDisplayName = info.UserDisplayName;

                InitTwoFactor boht = new InitTwoFactor() { DataContext = both };
                Pwin.HostDialog(boht);
                
                // Only an explicit false cancels. A null Result returns the code as entered.
                if (both.Result == false)
                {
                    return false;
                }
                newPass = both.Code;
                return true;
            }
        }
    }
}
