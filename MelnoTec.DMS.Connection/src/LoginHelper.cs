/*
 * Runs an interactive login or password change for a DMS connection. It picks a file-repository
 * flow or a server flow from the runtime type of the connection. Each flow hands the connection
 * call to the login handler as a background action and reads the login result type of the
 * exception that comes back. It then asks the user through the handler, adjusts its parameters and
 * retries, or reports the outcome and stops. PerformLogin and ChangePassword take one static lock
 * shared by every instance. Results are tri-state: true on success, false on failure, null when
 * the user canceled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Holds one connection and the handler that supplies every prompt, message and background
    /// action; it has no other state apart from the static login guard and the read-only switch.
    /// </summary>
    public class LoginHelper
    {
        /// <summary>
        /// Static, so all instances share it. PerformLogin and ChangePassword wait for it for at
        /// most 1000 ms; a timeout returns false (failure), not null (cancel).
        /// </summary>
        private static Object m_lockObject = new Object();
        /// <summary>
        /// Monitor locks are reentrant, so the lock alone cannot stop the same thread from entering
        /// PerformLogin again while a login is still running. This flag makes such a nested call
        /// return false. It is only read and written while the lock is held.
        /// </summary>
        private static Boolean m_performingLogin = false;

        private ILoginHandler m_handler;
        private DMSConnection m_conn;

        /// <summary>
        /// Neither argument is checked for null; a null connection or handler fails on first use.
        /// </summary>
        public LoginHelper(DMSConnection conn, ILoginHandler handler)
        {
            m_handler = handler;
            m_conn = conn;
        }

        /// <summary>
        /// Login
        /// </summary>
        /// <returns>true if success, false otherwise,
        /// null if login was canceled</returns>
        public Boolean? PerformLogin(Boolean byAutoConnect = false, bool performChallengeResponseLogin = true)
        {
            // The ref argument here is this method's own parameter copy, so if the server flow
            // clears it, the change is lost. Callers who need to know whether the login became
            // interactive must use the ref overload.
            return PerformLogin(ref byAutoConnect, performChallengeResponseLogin);
        }

        /// <summary>
        /// On return, byAutoConnect tells the caller whether the attempt stayed automatic: the
        /// server flow sets it to false as soon as it prompts the user. While it is true, the
        /// server flow reports failures in its quieter auto-connect form.
        /// </summary>
        public Boolean? PerformLogin(ref Boolean byAutoConnect, bool performChallengeResponseLogin = true)
        {
            // Another thread already holds the lock for longer than a second: this counts as a
            // failed login, not a canceled one.
            if (!Monitor.TryEnter(m_lockObject, 1000))
                return false;

            try
            {
                if (m_performingLogin)
                    return false;

                // The flag is set inside the outer try and cleared in the inner finally, so an
                // exception thrown by either flow cannot leave it stuck at true.
                m_performingLogin = true;
                try
                {
                    // An already connected connection returns true without calling LoginSucceeded
                    // on the handler.
                    if (m_conn.Connected)
                        return true;

                    // Any connection type other than these two gives false without any message to
                    // the user.
                    if (m_conn is PACConnection)
                        return PerformPACLogin(ref byAutoConnect);
                    else if (m_conn is ServerConnection)
                        return PerformServerLogin(ref byAutoConnect, performChallengeResponseLogin: performChallengeResponseLogin);
                    else
                        return false;
                }
                finally
                {
                    m_performingLogin = false;
                }
            }
            finally
            {
                Monitor.Exit(m_lockObject);
            }
        }

        /// <summary>
        /// Uses the same lock as PerformLogin but not the in-progress flag, and works only on a
        /// connected connection. Both flows start with an empty initial password for the dialog.
        /// </summary>
        public Boolean? ChangePassword()
        {
            if (!Monitor.TryEnter(m_lockObject, 1000))
                return false;

            try
            {
                if (!m_conn.Connected)
                    return false;

                if (m_conn is PACConnection)
                    return PACChangePassword(string.Empty);
                else if (m_conn is ServerConnection)
                    return ServerChangePassword((m_conn as ServerConnection).UserName, string.Empty);
                else
                    return false;
            }
            finally
            {
                Monitor.Exit(m_lockObject);
            }
        }

        /// <summary>
        /// Read only once, when a repository login starts, to choose the first open mode. Later
        /// answers to recovery or upgrade questions replace that mode rather than add to it.
        /// </summary>
        public bool ForcePACReadOnly { get; set; }

        private Boolean? PerformPACLogin(ref Boolean byAutoConnect)
        {
            PACConnection conn = m_conn as PACConnection;
            // A missing or empty file name fails without showing anything to the user.
            if (conn.Filename == null || conn.Filename.Length == 0)
                return false;
            // The extension is compared case-insensitively, so "NAME.PAC" is refused the same way,
            // after an information message.
            if (string.Equals(System.IO.Path.GetExtension(conn.Filename), ".pac", StringComparison.InvariantCultureIgnoreCase))
            {
                m_handler.ShowInfo(tr._("Sie haben eine PAC Datei Organizer Datei ausgewählt.\nDiese Datei kann nicht mehr mit dieser Version von MelveVo importiert werden.\nVerwenden Sie bitte eine ältere MelveVo Version, um die Datei in das DMSX Repositoryformat umzuwandeln."));
                return false;
            }

            // The first attempt uses an empty password, so a repository without a password opens
            // with no prompt. A password dialog appears only after the repository reports a wrong
            // password.
            String password = "";
            LoginParameter openType = ForcePACReadOnly ? LoginParameter.ReadOnly : LoginParameter.None;
            Func<IProgressStatus, Exception> action;
            DMSLoginException ex;
            while (true)
            {
                // The delegate captures the password and openType variables, not their values, so
                // each retry sends whatever the previous answer set. It returns the exception
                // instead of throwing it, so the handler can hand it back across the background
                // action.
                action = delegate(IProgressStatus progress)
                {
                    try { conn.Login(progress, null, password, null, openType); }
                    catch (Exception ex2) { return ex2; }
                    return null;
                };

                // TryGetSelfOrInner writes ex only when it finds a login exception. Without this
                // reset, a successful pass would still see the previous pass's error and repeat
                // that branch instead of breaking out.
                ex = null;

                Exception loginEx = m_handler.PerformBackgroundAction(tr._("Öffne Repository..."), false, action);
                // An error that carries no DMSLoginException ends the flow with false. A null
                // loginEx leaves ex null, which the next check treats as success.
                if (loginEx != null && !loginEx.TryGetSelfOrInner(ref ex))
                {
                    m_handler.LoginFailed(true, byAutoConnect, tr._("Fehler beim Öffnen: {0}", loginEx.Message));
                    return false;
                }

                if (ex == null)
                    break;
                else if (ex.Type == LoginResultType.WrongUsernameOrPassword)
                {
                    // An empty password means the automatic first attempt failed, so no error is
                    // shown yet. Example: the first pass with "" fails silently; if the next pass
                    // with the typed password also fails, the user sees the wrong-password message
                    // before the next dialog.
                    if (!string.IsNullOrEmpty(password))
                        m_handler.LoginFailed(false, byAutoConnect, tr._("Kennwort falsch!"));
                    String newUser = null;
                    Boolean saveCredentials;
                    // Asks only for a password: the returned user name and the save choice are
                    // ignored. If the user cancels the dialog, the result is null.
                    if (!m_handler.GetCredentials(GetCredentialsParams.None, ref newUser, out password, out saveCredentials))
                        return null;
                }
                else if (ex.Type == LoginResultType.NotClosedRecoverable)
                {
                    Boolean cancel;
                    // Yes retries with recovery, No retries without it, Cancel returns null.
                    Boolean result = m_handler.QuestionCancel(tr._("Die Datei wurde beim letzten Mal nicht ordnungsgemäß geschlossen. Möchten Sie die nicht gespeicherten Änderungen wiederherstellen?"), out cancel);
                    if (cancel)
                        return null;
                    else
                        openType = result ? LoginParameter.DoRecovery : LoginParameter.IgnoreRecovery;
                }
                else if (ex.Type == LoginResultType.NotClosedNotRecoverable)
                {
                    // Continuing retries with IgnoreRecovery; declining ends with null rather than
                    // false.
                    Boolean result = m_handler.Question(tr._("Die Datei wurde beim letzten Mal nicht ordnungsgemäß geschlossen. Nicht gespeicherte Änderungen können nicht wiederhergestellt werden. Möchten Sie fortfahren?"));
                    if (!result)
                        return null;
                    else
                        openType = LoginParameter.IgnoreRecovery;
                }
                else if (ex.Type == LoginResultType.AlreadyOpen)
                {
                    // The reason is shown as a non-fatal failure, but the result is null, so
                    // callers treat it like a cancel.
                    m_handler.LoginFailed(false, byAutoConnect, ex.Message);
                    return null;
                }
                else if (ex.Type == LoginResultType.NeedsUpgrade)
                {
                    Boolean cancel = false;
                    // Yes retries with PerformUpgrade, No retries read-only, Cancel returns null.
                    Boolean upgrade = m_handler.QuestionCancel(tr._("Diese Datei wurde mit einer älteren Version von MelveVo erstellt. Ein Bearbeiten mit dieser MelveVo Version ist erst möglich, wenn die Datei in das neue Format umgewandelt wird. Bei der Umwandlung wird eine Sicherheitskopie der Datei im gleichen Verzeichnis angelegt. Das Betrachten oder Bearbeiten mit älteren Versionen von MelveVo ist nach der Umwandlung nicht mehr möglich.\n\nWählen Sie „Ja“, um das Format umzuwandeln.\nWählen Sie „Nein“, um die Datei nur lesend zu öffnen."), out cancel);
                    if (cancel)
                        return null;
                    else if (upgrade)
                        openType = LoginParameter.PerformUpgrade;
                    else
                        openType = LoginParameter.ReadOnly;
                }
                else if (ex.Type == LoginResultType.PermissionDenied && openType != LoginParameter.ReadOnly)
                {
                    // A read-only retry is offered only while the current mode is not already
                    // ReadOnly. A denial during a read-only attempt (forced, or chosen here
                    // earlier) falls through to the final branch. There it ends with false, so the
                    // loop cannot ask this question twice in a row.
                    Boolean retry = m_handler.Question(tr._("Der Zugriff auf das Repository wurde verweigert.\nSoll versucht werden, die Datei lesend zu öffnen?"));
                    if (!retry)
                        return null;
                    else
                        openType = LoginParameter.ReadOnly;
                }
                else
                {
                    // Any other result type ends the flow as a fatal failure, with the exception's
                    // own message.
                    m_handler.LoginFailed(true, byAutoConnect, ex.Message);
                    return false;
                }
            }

            // Reached only through the break above, that is, after a pass with no error.
            m_handler.LoginSucceeded();
            return true;
        }

        /// <summary>
        /// User and pass are null on a normal login; the password-change path passes the user name
        /// and the new password. performChallengeResponseLogin only decides whether the first
        /// attempt carries the challenge-response parameter.
        /// </summary>
        private Boolean? PerformServerLogin(ref Boolean byAutoConnect,
            String user = null, String pass = null, bool performChallengeResponseLogin = true)
        {
            DMSLoginException ex = null;
            ServerConnection conn = m_conn as ServerConnection;

            // Checked again here because ServerChangePassword also enters this method directly,
            // without PerformLogin's own checks.
            if (m_conn.Connected)
                return true;

            // These four values carry state from one pass of the loop to the next. An error branch
            // sets them and continues, and the top of the next pass acts on them: it prompts, adds
            // parameters, or chooses the second-factor dialog.
            Boolean needsAuthentification = false;
            Boolean needsSecondFactor = false;

            Boolean createUser = false;
            String secondFactor = null;

            SecondFactorInfo secondFactorInfo = null;

            // Login parameters
            List<LoginParameter> lParam = new List<LoginParameter>();
            // lParam is kept free of duplicates by checking Contains before each Add. The one
            // exception is KillOtherSessions, which is removed after every snapshot.
            if (performChallengeResponseLogin)
                lParam.Add(LoginParameter.PerformChallengeResponseLogin);
            while (true)
            {
                // ask user for credentials if required
                if (needsAuthentification)
                {
                    // The credentials dialog always includes the user name. Password saving is
                    // blocked or offered according to what the connection reports.
                    GetCredentialsParams cParam = GetCredentialsParams.WithUsername;
                    if (conn.DenyPasswordSave)
                        cParam |= GetCredentialsParams.DenyPasswordSave;

                    if (conn.CanPerformChallengeResponse)
                        cParam |= GetCredentialsParams.CanSaveAccountCredentials;

                    if (createUser)
                        cParam |= GetCredentialsParams.CreateNewUser;

                    Boolean saveCredentials = false;
                    // user is passed by ref, so the dialog can start with the name from the last
                    // attempt and the typed name replaces it. If the user cancels, the result is
                    // null.
                    if (!m_handler.GetCredentials(cParam, ref user, out pass, out saveCredentials))
                        return null;
                    // Once the user has typed credentials, challenge-response is dropped for every
                    // remaining attempt; nothing adds it back.
                    lParam.Remove(LoginParameter.PerformChallengeResponseLogin);

                    // Prompting makes the login interactive. Later errors then go through the full
                    // switch below, and the caller's ref variable shows the change.
                    byAutoConnect = false;

                    // The save choice is applied again on each prompt, so unticking it on a later
                    // attempt removes the parameter again.
                    if (saveCredentials)
                    {
                        if (!lParam.Contains(LoginParameter.SaveChallengeResponseLogin))
                            lParam.Add(LoginParameter.SaveChallengeResponseLogin);                        
                    }
                    else
                        lParam.Remove(LoginParameter.SaveChallengeResponseLogin);
                }

                if (needsSecondFactor)
                {
                    byAutoConnect = false;
                    Boolean trustDevice = false;
                    // Without second-factor info from the server, GetSecondFactor asks for a code
                    // and may set trustDevice. With such info, InitSecondFactor is used instead
                    // and trustDevice stays false, so TrustDevice is removed. Canceling either
                    // dialog returns null.
                    if ((secondFactorInfo == null
                        && !m_handler.GetSecondFactor(GetSecondFactorParams.CanTrustDevice, out secondFactor, out trustDevice)) ||
                        (secondFactorInfo != null
                        && !m_handler.InitSecondFactor(GetSecondFactorParams.CanTrustDevice, secondFactorInfo, out secondFactor)))
                    {
                        return null;
                    }

                    if (trustDevice)
                    {
                        if (!lParam.Contains(LoginParameter.TrustDevice))
                            lParam.Add(LoginParameter.TrustDevice);
                    }
                    else
                        lParam.Remove(LoginParameter.TrustDevice);
                }

                // Set create parameter
                if (createUser)
                {
                    if (!lParam.Contains(LoginParameter.CreateUser))
                        lParam.Add(LoginParameter.CreateUser);
                }
                else
                    lParam.Remove(LoginParameter.CreateUser);
                // Creating a user is a one-attempt request. The next pass drops CreateUser unless
                // the server offers user creation again.
                createUser = false;

                // The snapshot is taken before KillOtherSessions is removed, so that parameter
                // goes out with exactly one attempt. Example: the list
                // [PerformChallengeResponseLogin, KillOtherSessions] is sent as is, and afterwards
                // the list holds only PerformChallengeResponseLogin.
                LoginParameter[] lp = lParam.ToArray();
                // Remove KillOtherSessions parameter after use
                lParam.Remove(LoginParameter.KillOtherSessions);

                // Captures this pass's lp array and the current user, pass and secondFactor. As in
                // the repository flow, the exception is returned, not thrown.
                Func<IProgressStatus, Exception> action = delegate(IProgressStatus progress)
                {
                    try { m_conn.Login(progress, user, pass, secondFactor, lp); }
                    catch (Exception ex2) { return ex2; }
                    return null;
                };

                Exception loginEx = m_handler.PerformBackgroundAction(tr._("Login..."), true, action);
                // No exception means the connection is logged in; the handler is told, and true is
                // returned.
                if (loginEx == null)
                {
                    m_handler.LoginSucceeded();
                    return true;
                }
                else if (loginEx.TryGetSelfOrInner(ref ex))
                {
                    // A connection failure ends the flow in both modes, since retrying with other
                    // credentials cannot help.
                    if (ex.Type == LoginResultType.ConnectFailed)
                    {
                        // The message is built from the wrapped cause of the login exception, not
                        // from the login exception itself.
                        Exception connectEx = ex.InnerException.Unwrap();
                        if (!byAutoConnect)
                        {
                            // When the endpoint cannot be reached, the useful reason sits in that
                            // exception's inner exception, so that message is shown and logged
                            // instead.
                            if (connectEx is System.ServiceModel.EndpointNotFoundException && connectEx.InnerException != null)
                            {
                                // In interactive mode the whole exception is logged; in
                                // auto-connect mode only an informational line with the message is
                                // written.
                                Logging.WriteException(connectEx.InnerException);
                                m_handler.LoginFailed(false, false, tr._("Verbindungsfehler: {0}\nBitte versuchen Sie es zu einem späteren Zeitpunkt erneut.", connectEx.InnerException.Message));
                            }
                            else
                            {
                                Logging.WriteException(connectEx);
                                m_handler.LoginFailed(false, false, tr._("Verbindungsfehler: {0}\nBitte versuchen Sie es zu einem späteren Zeitpunkt erneut.", connectEx.Message));
                            }
                        }
                        else
                        {
                            String msg;
                            if (connectEx is System.ServiceModel.EndpointNotFoundException && connectEx.InnerException != null)
                            {
                                Logging.WriteInfo("AutoConnect failed: " + connectEx.InnerException.Message);
                                // "?? \"\"" makes sure the handler never receives a null message.
                                msg = tr._("Verbindungsfehler: {0}", connectEx.InnerException.Message) ?? "";
                            }
                            else
                            {
                                Logging.WriteInfo("AutoConnect failed: " + connectEx.Message);
                                msg = tr._("Verbindungsfehler: {0}", connectEx.Message) ?? "";
                            }
                            m_handler.LoginFailed(false, true, msg);
                        }
                        return false;
                    }
                    else if (byAutoConnect)
                    {
                        // During auto-connect only three results lead to another attempt: a first
                        // request for authentication, a first request for a second factor, and an
                        // offer to create a user. Each sets a flag, so the next pass prompts and
                        // clears byAutoConnect. Every other result ends the auto-connect with a
                        // logged, fatal failure.
                        if (ex.Type == LoginResultType.AuthentificationRequired && !needsAuthentification)
                        {
                            needsAuthentification = true;
                            continue;
                        }
                        else if (ex.Type == LoginResultType.SecondFactorRequired && !needsSecondFactor)
                        {
                            needsSecondFactor = true;
                            continue;
                        }
                        else if (ex.Type == LoginResultType.CanCreateUser)
                        {
                            createUser = true;
                            needsAuthentification = true;
                            continue;
                        }
                        else
                        {
                            Logging.WriteInfo("AutoConnect failed: " + ex.Message);
                            m_handler.LoginFailed(true, true, ex.Message);
                            return false;
                        }
                    }
                    else
                    {
                        // Interactive handling: continue means another attempt with the updated
                        // state; return ends the flow.
                        switch (ex.Type)
                        {
                            case LoginResultType.UnknownClientId:
                            case LoginResultType.InvalidClientId:
                            case LoginResultType.UnknownClientIdPrefix:
                                {
                                    m_handler.LoginFailed(true, false, ex.Message);
                                    return false;
                                }
                            case LoginResultType.PermissionDenied:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Sie haben keine Berechtigung zum Login!"));
                                    return false;
                                }
                            case LoginResultType.InvalidClientVersion:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Nicht unterstützte Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Client, um sich mit diesem Server oder Cloudkonto zu verbinden."));
                                    return false;
                                }
                            case LoginResultType.UnsupportedServerVersion:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Nicht unterstützte Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Server, um sich mit diesem zu verbinden."));
                                    return false;
                                }
                            case LoginResultType.AccountDisabled:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Authentifizierung fehlgeschlagen. Benutzerzugang ist deaktiviert!"));
                                    return false;
                                }
                            // The result of the password-change flow becomes the result of the
                            // login, with the current parameter list passed along. If no user name
                            // was ever entered, user is still null and that overload returns null
                            // at once.
                            case LoginResultType.MustChangePassword:
                                {
                                    m_handler.ShowInfo(tr._("Bitte ändern Sie aus Sicherheitsgründen Ihr Kennwort."));
                                    return ServerChangePassword(user, pass, lParam);
                                }
                            case LoginResultType.PasswordExpired:
                                {
                                    m_handler.ShowInfo(tr._("Bitte ändern Sie aus Sicherheitsgründen Ihr Kennwort."));
                                    return ServerChangePassword(user, pass, lParam);
                                }
                            // The error is shown first, then the failure is reported with no
                            // message. The loop then prompts for credentials again.
                            case LoginResultType.WrongUsernameOrPassword:
                                {
                                    m_handler.ShowError(tr._("Benutzername oder Kennwort falsch!"));
                                    m_handler.LoginFailed(true, false);
                                    // Loops for another attempt and asks the user for credentials.
                                    needsAuthentification = true;
                                    continue;
                                }
                            // Credentials are not asked for again; the next pass sends the
                            // previous user and password together with the code.
                            case LoginResultType.SecondFactorRequired:
                                {
                                    needsAuthentification = false;
                                    needsSecondFactor = true;
                                    continue;
                                }
                            // The info from the server makes the next pass use InitSecondFactor
                            // instead of GetSecondFactor.
                            case LoginResultType.InitSecondFactor:
                                {
                                    needsAuthentification = false;
                                    needsSecondFactor = true;
                                    secondFactorInfo = ex.SecondFactorInfo;
                                    continue;
                                }
                            // needsSecondFactor is left unchanged, so a pass that already asked
                            // for a code asks again. The replaced info may be null, and null
                            // switches the dialog back to GetSecondFactor.
                            case LoginResultType.InvalidSecondFactor:
                                {
                                    m_handler.ShowError(tr._("Code der 2-Faktor-Authentifizierung ungültig."));
                                    secondFactorInfo = ex.SecondFactorInfo;
                                    continue;
                                }
                            case LoginResultType.AccountExpired:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Der Benutzerzugang ist abgelaufen!"));
                                    // Ends the login after the message.
                                    return false;
                                }
                            case LoginResultType.LockedTemporarily:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Authentifizierung fehlgeschlagen. Benutzer ist zurzeit gesperrt!"));
                                    return false;
                                }
                            case LoginResultType.MaxKnownUsersExceeded:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Login fehlgeschlagen. Maximale Anzahl von bekannten Benutzern im System erreicht!"));
                                    return false;
                                }
                            case LoginResultType.MaxSessionsExceeded:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Login fehlgeschlagen. Maximale Anzahl von Logins im System erreicht!"));
                                    return false;
                                }
                            // If the user agrees, the next attempt sends the same credentials with
                            // no prompts and KillOtherSessions added for that one attempt. The
                            // same applies to the per-user limit below.
                            case LoginResultType.MaxSessionsExceededCanKill:
                                {
                                    Boolean kill = m_handler.Question(tr._("Maximale Anzahl von Logins im System erreicht!\nSollen andere Verbindungen Ihres Benutzers getrennt werden, um einen Login zu ermöglichen?"));
                                    if (!kill)
                                    {
                                        m_handler.LoginFailed(true, false);
                                        return false;
                                    }
                                    needsAuthentification = false;
                                    needsSecondFactor = false;
                                    lParam.Add(LoginParameter.KillOtherSessions);
                                    continue;
                                }
                            case LoginResultType.MaxSessionsPerUserExceeded:
                                {
                                    Boolean kill = m_handler.Question(tr._("Maximale Anzahl von Logins Ihres Benutzers erreicht!\nSollen andere Verbindungen Ihres Benutzers getrennt werden, um einen Login zu ermöglichen?"));
                                    if (!kill)
                                    {
                                        m_handler.LoginFailed(true, false);
                                        return false;
                                    }
                                    needsAuthentification = false;
                                    needsSecondFactor = false;
                                    lParam.Add(LoginParameter.KillOtherSessions);
                                    continue;
                                }
                            case LoginResultType.InvalidCredentials:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Login über integrierte Authentifizierung fehlgeschlagen!"));
                                    return false;
                                }
                            // The first request leads to a credentials prompt. A second request
                            // after credentials were entered is treated as a server error.
                            case LoginResultType.AuthentificationRequired:
                                {
                                    if (!needsAuthentification)
                                    {
                                        needsAuthentification = true;
                                        continue;
                                    }
                                    else
                                    {
                                        m_handler.LoginFailed(true, false, tr._("Authentifizierung aufgrund eines Serverfehlers fehlgeschlagen. Bitte versuchen Sie es zu einem späteren Zeitpunkt erneut!"));
                                        return false;
                                    }
                                }
                            case LoginResultType.InvalidAPIKey:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Der verwendete API-Schlüssel wurde vom Server nicht akzeptiert!"));
                                    return false;
                                }
                            // This break leaves only the switch, not the loop. The next pass asks
                            // for credentials with the create-user option and sends CreateUser.
                            case LoginResultType.CanCreateUser:
                                {
                                    createUser = true;
                                    needsAuthentification = true;
                                    break;
                                }
                            default:
                                {
                                    m_handler.LoginFailed(true, false, tr._("Authentifizierung aufgrund eines Serverfehlers fehlgeschlagen. Bitte versuchen Sie es zu einem späteren Zeitpunkt erneut!"));
                                    return false;
                                }
                        }
                    }
                }
                else if (loginEx.Is<OperationCanceledException>())
                {
                    // Canceling the background action ends the login as canceled, not failed.
                    return null;
                }
                else
                {
                    // Any other exception ends the flow. In auto-connect mode it is also logged,
                    // and the handler is told whether this was an automatic attempt.
                    if (byAutoConnect)
                        Logging.WriteInfo("AutoConnect failed: " + loginEx.Message);
                    m_handler.LoginFailed(false, byAutoConnect, tr._("Login fehlgeschlagen:\n{0}\nBitte versuchen Sie es zu einem späteren Zeitpunkt erneut.", loginEx.Unwrap().Message));
                    return false;
                }
            }
        }

        /// <summary>
        /// Loops between the password dialog and the attempt until the change succeeds, fails for
        /// good, or is canceled. The dialog may change initPassword through ref, so the next round
        /// starts from the old password the user typed last.
        /// </summary>
        public Boolean? ServerChangePassword(String username, String initialPassword = "", IEnumerable<LoginParameter> loginParams = null)
        {
            // An empty or missing user name returns null without showing a dialog.
            if (String.IsNullOrEmpty(username))
                return null;

            String initPassword = initialPassword;
            while (true)
            {
                String newPassword;
                if (!m_handler.ChangePassword(true, username, ref initPassword, out newPassword))
                    return null;

                try
                {
                    // The inner overload returns null for errors the user can correct. That null
                    // keeps the loop running and opens the dialog again; true or false ends it.
                    Boolean? res = ServerChangePassword(username, initPassword, newPassword, loginParams);
                    if (res != null)
                        return res;
                }
                catch (Exception ex) when (ex is OperationCanceledException || (ex is ContainerException && ex.InnerException is OperationCanceledException))
                {
                    // Cancellation, whether direct or wrapped once in a ContainerException, gives
                    // null.
                    return null;
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and shown, and the loop opens the dialog again
                    // instead of returning.
                    Logging.WriteException(ex);
                    m_handler.ShowError(tr._("Kennwortänderung fehlgeschlagen:\n{0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Makes one change attempt and maps the outcome: true on success, false for problems the
        /// user cannot fix, null for password-policy and old-password errors, so the caller can ask
        /// again. Exceptions that are not login exceptions reach the caller.
        /// </summary>
        public Boolean? ServerChangePassword(String username, String oldPassword, String newPassword, IEnumerable<LoginParameter> loginParams = null)
        {
            if (String.IsNullOrEmpty(username))
                return null;

            // A copy, so the caller's list (for example the login parameters of
            // PerformServerLogin) is never changed here.
            List<LoginParameter> lParam = new List<LoginParameter>();
            if (loginParams != null)
                lParam.AddRange(loginParams);

            Func<IProgressStatus, Object> action = delegate(IProgressStatus progress)
            {
                // The connection call runs inside the handler's background action. Only errors
                // matter here: the result is null and the exception is left to propagate.
                m_conn.ChangePassword(username, oldPassword, newPassword, null, lParam.ToArray());
                return null;
            };

            try
            {
                // The return value of the background action is ignored; this catch handles
                // failures only when they arrive as exceptions.
                m_handler.PerformBackgroundAction(tr._("Ändere Kennwort..."), false, action);
                m_handler.ChangePasswordSucceeded();
                return true;
            }
            catch (Exception ex) when (ex is DMSLoginException || ex.InnerException is DMSLoginException)
            {
                // Unwraps a login exception found directly or one level inside another exception.
                DMSLoginException loginEx = (ex is DMSLoginException ? (DMSLoginException)ex : (DMSLoginException)ex.InnerException);
                switch (loginEx.Type)
                {
                    case LoginResultType.PermissionDenied:
                        {
                            m_handler.ShowChangePasswordError(tr._("Sie haben keine Berechtigung zum Login!"), null);
                            return false;
                        }
                    case LoginResultType.InvalidClientVersion:
                        {
                            m_handler.ShowChangePasswordError(tr._("Nicht unterstützte Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Client, um sich mit diesem Server oder Cloudkonto zu verbinden."), null);
                            return false;
                        }
                    case LoginResultType.UnsupportedServerVersion:
                        {
                            m_handler.ShowChangePasswordError(tr._("Nicht unterstützte Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Server, um sich mit diesem zu verbinden."), null);
                            return false;
                        }
                    case LoginResultType.AccountDisabled:
                        {
                            m_handler.ShowChangePasswordError(tr._("Authentifizierung fehlgeschlagen. Benutzerzugang ist deaktiviert!"), null);
                            return false;
                        }
                    case LoginResultType.PasswordChangeDenied:
                        {
                            m_handler.ShowChangePasswordError(tr._("Kennwort darf nicht geändert werden!"), null);
                            return false;
                        }
                    case LoginResultType.WrongUsernameOrPassword:
                        {
                            // Null lets the caller's loop open the password dialog again, where
                            // the user can re-enter the old password.
                            m_handler.ShowChangePasswordError(tr._("Das alte Kennwort ist falsch!"), null);
                            return null;
                        }
                    case LoginResultType.ChangeTooSoon:
                        {
                            // Policy-related errors also pass the server's password policy to the
                            // handler, so the dialog can show the rules.
                            m_handler.ShowChangePasswordError(tr._("Der minimale Zeitabstand zwischen zwei Kennwortänderungen wurde unterschritten."), loginEx.PasswordPolicy);
                            return null;
                        }
                    case LoginResultType.ContainsDictionaryWord:
                        {
                            m_handler.ShowChangePasswordError(tr._("Das Kennwort enthält ein verbotenes Wort!"), null);
                            return null;
                        }
                    case LoginResultType.ContainsUserData:
                        {
                            m_handler.ShowChangePasswordError(tr._("Das Kennwort enthält Benutzerdaten!"), null);
                            return null;
                        }
                    case LoginResultType.PasswordTooLong:
                        {
                            m_handler.ShowChangePasswordError(tr._("Das Kennwort ist zu lang!"), loginEx.PasswordPolicy);
                            return null;
                        }
                    case LoginResultType.PasswordTooShort:
                        {
                            m_handler.ShowChangePasswordError(tr._("Das Kennwort ist zu kurz!"), loginEx.PasswordPolicy);
                            return null;
                        }
                    case LoginResultType.RecentlyUsed:
                        {
                            m_handler.ShowChangePasswordError(tr._("Das Kennwort wurde bereits verwendet!"), null);
                            return null;
                        }
                    case LoginResultType.TooLessCharTypes:
                        {
                            m_handler.ShowChangePasswordError(tr._("Das Kennwort ist nicht ausreichend komplex!"), loginEx.PasswordPolicy);
                            return null;
                        }
                    case LoginResultType.MaxKnownUsersExceeded:
                        {
                            m_handler.ShowChangePasswordError(tr._("Maximale Anzahl von bekannten Benutzern im System erreicht!"), null);
                            return false;
                        }
                    case LoginResultType.MaxSessionsExceeded:
                        {
                            m_handler.ShowChangePasswordError(tr._("Maximale Anzahl von Logins im System erreicht!"), null);
                            return false;
                        }
                    case LoginResultType.InvalidAPIKey:
                        {
                            m_handler.ShowChangePasswordError(tr._("Der verwendete API-Schlüssel wurde vom Server nicht akzeptiert!"), null);
                            return false;
                        }
                    case LoginResultType.SecondFactorRequired:
                    case LoginResultType.InitSecondFactor:
                        {
                            // The password change is treated as done, and a full server login
                            // follows with the new password. It uses a local auto-connect value of
                            // false, so prompts are allowed and any change to it is not passed
                            // back.
                            Boolean byAutoConnect = false;
                            m_handler.ChangePasswordSucceeded();
                            return PerformServerLogin(ref byAutoConnect, username, newPassword, true);
                        }
                    default:
                        {
                            m_handler.ShowChangePasswordError(tr._("Authentifizierung aufgrund eines Serverfehlers fehlgeschlagen. Versuchen Sie es später erneut!"), null);
                            return false;
                        }
                }
            }
        }

        /// <summary>
        /// Changes a repository password directly on the calling thread, without a background
        /// action. The dialog is opened without a user name.
        /// </summary>
        private Boolean? PACChangePassword(String initialPassword = "")
        {
            // The public caller already checked the connection; this repeated check returns null,
            // not false.
            if (!m_conn.Connected)
                return null;

            String initPassword = initialPassword;
            while (true)
            {
                String newPassword;
                // Passing false and a null user name makes the dialog ask only for the old and new
                // passwords. Canceling returns null.
                if (!m_handler.ChangePassword(false, null, ref initPassword, out newPassword))
                    return null;

                try
                {
                    m_conn.ChangePassword(null, initPassword, newPassword, null);
                    m_handler.ChangePasswordSucceeded();
                    return true;
                }
                catch (DMSLoginException ex) when (ex.Type == LoginResultType.WrongUsernameOrPassword)
                {
                    // A wrong old password shows an error and opens the dialog again.
                    m_handler.ShowError(tr._("Das alte Kennwort ist falsch!"));
                    continue;
                }
                catch (Exception ex)
                {
                    // Any other error is logged and shown, and ends the change with false rather
                    // than asking again.
                    Logging.WriteException(ex);
                    m_handler.ShowError(tr._("Kennwortänderung fehlgeschlagen: {0}", ex.Message));
                    return false;
                }
            }
        }
    }
}
