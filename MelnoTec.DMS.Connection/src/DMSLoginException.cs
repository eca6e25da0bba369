/*
 * Reports a failed login or repository open as an exception keyed by a login result type. Message
 * maps each type to a fixed user-facing sentence. The exceptions are AlreadyOpen and Failed, which
 * draw on the inner exception when one is given, and unmatched types, which show their enum name.
 * Two settable properties carry extra data for callers; the constructors never set them and
 * Message never reads them.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using System;

namespace MelnoTec.DMS.Connection
{
    public class DMSLoginException : Exception
    {
        /// <summary>
        /// The only value Message switches on; fixed at construction and exposed by Type.
        /// </summary>
        private LoginResultType m_type;

        /// <summary>
        /// Without an inner exception, AlreadyOpen and Failed fall back to their generic texts.
        /// </summary>
        public DMSLoginException(LoginResultType type) : base()
        {
            m_type = type;
        }

        /// <summary>
        /// The base message is empty but overridden; the inner exception is what AlreadyOpen and
        /// Failed read.
        /// </summary>
        public DMSLoginException(LoginResultType type, Exception inner) : base("", inner)
        {
            m_type = type;
        }
        /// <summary>
        /// Computed on every read from the type and the inner exception. Several types share one
        /// sentence, so Type, not Message, tells them apart.
        /// </summary>
        public override string Message {
            get {
                switch(m_type)
                {
                    // This and UnsupportedServerVersion open with the same detection sentence but
                    // ask to update the client or the server respectively.
                    case LoginResultType.InvalidClientVersion:
                        return tr._("Nicht unterstützte Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Client, um sich mit diesem Server oder Cloudkonto zu verbinden.");

                    case LoginResultType.UnsupportedServerVersion:
                        return tr._("Nicht unterstützte Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Server, um sich mit diesem zu verbinden.");

                    case LoginResultType.InternalError:
                        return tr._("Interner Fehler.");

                    case LoginResultType.WrongUsernameOrPassword:
                        return tr._("Benutzername oder Kennwort falsch.");

                    case LoginResultType.PasswordExpired:
                        return tr._("Das Kennwort ist abgelaufen.");

                    case LoginResultType.AccountDisabled:
                        return tr._("Der Benutzerzugang ist deaktiviert.");

                    case LoginResultType.LockedTemporarily:
                        return tr._("Der Benutzerzugang ist gesperrt.");

                    case LoginResultType.MustChangePassword:
                        return tr._("Das Kennwort muss geändert werden.");

                    // The password-rule types from here to RecentlyUsed each give one short
                    // sentence naming the rule the password broke.
                    case LoginResultType.ChangeTooSoon:
                        return tr._("Das Kennwort darf noch nicht geändert werden.");

                    case LoginResultType.PasswordTooShort:
                        return tr._("Das Kennwort ist zu kurz.");

                    case LoginResultType.PasswordTooLong:
                        return tr._("Das Kennwort ist zu lang.");

                    case LoginResultType.TooLessCharTypes:
                        return tr._("Das Kennwort ist zu einfach.");

                    case LoginResultType.ContainsUserData:
                        return tr._("Das Kennwort enthält Teile des Benutzernamens.");

                    case LoginResultType.ContainsDictionaryWord:
                        return tr._("Das Kennwort enthält ein nicht erlaubtes Wort.");

                    case LoginResultType.RecentlyUsed:
                        return tr._("Das Kennwort wurde bereits benutzt.");

                    case LoginResultType.MaxSessionsExceeded:
                        return tr._("Die maximale Anzahl an Benutzersessions wurde überschritten.");

                    // Both types map to one per-user sentence, while MaxSessionsExceeded and
                    // SessionMaxReachedKillPossible use the overall session text.
                    case LoginResultType.MaxSessionsPerUserExceeded:
                    case LoginResultType.MaxSessionsExceededCanKill:
                        return tr._("Die maximale Anzahl an Sessions des Benutzers wurde überschritten!");

                    case LoginResultType.MaxKnownUsersExceeded:
                        return tr._("Die maximale Anzahl an Benutzern wurde überschritten!");

                    case LoginResultType.SessionMaxReachedKillPossible:
                        return tr._("Die maximale Anzahl an Benutzersessions wurde überschritten!");

                    case LoginResultType.AccountExpired:
                        return tr._("Der Benutzerzugang ist abgelaufen.");

                    case LoginResultType.PasswordChangeDenied:
                        return tr._("Das Kennwort darf nicht geändert werden.");

                    case LoginResultType.ConnectFailed:
                        return tr._("Verbindung fehlgeschlagen.");

                    // Recoverable and not-recoverable unclosed files produce the same sentence;
                    // only Type shows which one occurred.
                    case LoginResultType.NotClosedRecoverable:
                        return tr._("Die Datei wurde nicht ordnungsgemäß geschlossen.");

                    case LoginResultType.NotClosedNotRecoverable:
                        return tr._("Die Datei wurde nicht ordnungsgemäß geschlossen.");

                    case LoginResultType.NotClosedWrongVersion:
                        return tr._("Die Datei wurde von einer früheren Version von MelveVo nicht ordnungsgemäß geschlossen!\nÖffnen Sie die Datei in der früheren Version von MelveVo für eine Wiederherstellung.");

                    case LoginResultType.NeedsUpgrade:
                        return tr._("Die Datei muss auf die aktuelle Version von MelveVo upgegraded werden.");

                    // An inner exception's message replaces the generic text entirely, with no
                    // prefix.
                    case LoginResultType.AlreadyOpen:
                        if (InnerException != null)
                            return InnerException.Message;
                        else
                            return tr._("Die Datei ist bereits geöffnet.");

                    // Three outcomes: a PACException inner gets the open-error prefix and any
                    // other inner the action-failed prefix, each followed by its message; no inner
                    // gives the plain failure text.
                    case LoginResultType.Failed:
                        if (InnerException!=null)
                        {
                            // The type test picks only the prefix; the inner message is used
                            // unchanged in both branches.
                            if (InnerException is PACException)
                                return tr._("Fehler beim Öffnen: {0}", InnerException.Message);
                            else
                                return tr._("Aktion fehlgeschlagen: {0}", InnerException.Message);
                        }
                        else
                        {
                            return tr._("Aktion fehlgeschlagen!");
                        }

                    case LoginResultType.InvalidAPIKey:
                        return tr._("Der verwendete API-Schlüssel wird nicht vom Server akzeptiert.");

                    case LoginResultType.InvalidAPIKeyChallenge:
                        return tr._("API-Schlüsselidentifikation war nicht eindeutig.");

                    case LoginResultType.UnknownClientId:
                        return tr._("Die angegebene Kundenkennung konnte nicht gefunden werden.\nBitte registrieren Sie sich für die MelveVo Cloud, um eine Kundenkennung zu erhalten.");

                    case LoginResultType.InvalidClientId:
                        return tr._("Die angegebene Kundenkennung ist ungültig.");

                    case LoginResultType.UnknownClientIdPrefix:
                        return tr._("Für die angegebene Kundenkennung wurde kein Redirector konfiguriert. Bitte überprüfen Sie die Eingabe oder wenden Sie sich an Ihren Administrator.");

                    case LoginResultType.PermissionDenied:
                        return tr._("Sie haben keine Berechtigung zum Login!");

                    case LoginResultType.InvalidCredentials:
                        return tr._("Login über integrierte Authentifizierung fehlgeschlagen!");

                    case LoginResultType.AuthentificationRequired:
                        return tr._("Zugangsdaten erforderlich.");

                    case LoginResultType.CanCreateUser:
                        return tr._("Noch kein Benutzer angelegt.");

                    case LoginResultType.SecondFactorRequired:
                        return tr._("Zwei-Faktor-Authentifizierung erforderlich.");

                    case LoginResultType.InitSecondFactor:
                        return tr._("Einrichtung der Zwei-Faktor-Authentifizierung erforderlich.");

                    case LoginResultType.InvalidSecondFactor:
                        return tr._("Ungültiger zweiter Faktor.");

                    default:
                        // Format g gives the member name, or the number when the value has no
                        // named member, so every unmatched type still shows which value it was.
                        return tr._("Aktion fehlgeschlagen ({0})!", m_type.ToString("g"));
                   
                }
            }
        }

        /// <summary>
        /// Callers branch on this rather than on Message, since Message text repeats across types.
        /// </summary>
        public LoginResultType Type {
            get {
                return m_type;
            }
        }

        /// <summary>
        /// Left null by both constructors; a caller that has a password policy attaches it after
        /// construction.
        /// </summary>
        public UserManagementPasswordPolicy PasswordPolicy {
            get;
            set;
        }

        /// <summary>
        /// Also null until set after construction; Message does not read it, even for the
        /// second-factor types.
        /// </summary>
        public SecondFactorInfo SecondFactorInfo
        {
            get;
            set;
        }
    }
}
