/*
 * Implements ILoginHandler for console and service use. It asks for credentials, password changes,
 * yes/no answers and second-factor codes on the console; when running as a service it answers
 * without any prompt. Credentials entered during a login or password change are held in temporary
 * fields. They are written to the IConfig only after the caller reports success through
 * LoginSucceeded or ChangePasswordSucceeded, and only if the user agreed to save them. LoginFailed
 * records the failure, so a service stops retrying and the next GetCredentials can ignore stored
 * values.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.Reflection;

using tr2 = MelnoTec.Common.tr;

namespace MelnoTec.DMS.Connection
{
    public class ConsoleLoginHandler : ILoginHandler
    {
        /// <summary>
        /// Source of stored username and password for GetCredentials and target of UpdateConfig.
        /// </summary>
        private IConfig m_config;

        /// <summary>
        /// When true no prompt is shown: questions answer no or cancel, and missing credentials or
        /// second-factor requests fail.
        /// </summary>
        private bool m_isService;
        /// <summary>
        /// Pending values for UpdateConfig; null means that setting is not written.
        /// </summary>
        private string m_passwordTemp;
        private string m_usernameTemp;
        private string m_serverName;
        /// <summary>
        /// Set by LoginFailed and cleared by LoginSucceeded; in service mode it makes
        /// GetCredentials give up instead of retrying.
        /// </summary>
        private bool m_lastLoginFailed;

        private bool m_saveCredentials;
        /// <summary>
        /// Set by LoginFailed when stored credentials must be ignored, so the next GetCredentials
        /// prompts instead of reading the config.
        /// </summary>
        private bool m_dropCredentials;

        private const string USERNAME = "username";
        private const string PASSWORD = "password";

        private string m_productVersion;

        public ConsoleLoginHandler(IConfig config, bool isService, string serverName)
        {
            m_config = config;
            if (m_config.HasSetting(PASSWORD))
            {
                // damit das kennwort auch abgefragt werden kann
                var settings = new List<ConfigDefaultSetting>();
                // The default has an empty value and the Secret flag; GetCredentials treats an
                // empty stored password as missing and prompts for it.
                settings.Add(new ConfigDefaultSetting { Name = PASSWORD, Value = "", Flags = ConfigValueFlag.Secret });
                m_config.SetDefaultSettings(settings.ToArray());
            }
            
            m_isService = isService;
            m_serverName = serverName;
            m_dropCredentials = false;
            m_lastLoginFailed = false;

            Reset();
        }

        /// <summary>
        /// Called at the start of ChangePassword and GetCredentials, so values queued in an earlier
        /// round cannot be saved by a later success call.
        /// </summary>
        private void Reset()
        {
            m_passwordTemp = null;
            m_usernameTemp = null;
            m_saveCredentials = false;
        }

        public string ProductVersion
        {
            get
            {
                // Computed once from the executing assembly's version and then cached.
                if (m_productVersion == null)
                    m_productVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                return m_productVersion;
            }
        }
        
        public bool ChangePassword(bool withUsername, string userName, ref string currentPassword, out string newPassword)
        {
            // Reset clears any pending username, so a saved password change writes only the
            // password.
            Reset();
            newPassword = "";

            // A service cannot prompt, so it reports the change as not done, with an empty new
            // password.
            if (m_isService)
                return false;

            if (withUsername && !string.IsNullOrEmpty(userName))
                Console.WriteLine(tr._("Bitte wählen Sie ein neues Kennwort für den Benutzer {0}.", userName));
            else
                Console.WriteLine(tr._("Bitte wählen Sie ein neues Kennwort."));

            Console.Write(tr._("Aktuelles Kennwort:"));
            // The padding after each label lines the three masked inputs up in one column.
            Console.Write("           ");
            // Escape at any of the three prompts aborts the change with false; the aborted field
            // is then null.
            if (!GetPassword(out currentPassword))
                return false;

            Console.Write(tr._("Neues Kennwort:"));
            Console.Write("               ");
            if (!GetPassword(out newPassword))
                return false;
            Console.Write("Neues Kennwort (wiederholen):");
            Console.Write(" ");
            if (!GetPassword(out string newPasswordRepeat))
                return false;

            // A mismatch returns false, although newPassword still holds the first entry.
            if (newPassword != newPasswordRepeat)
            {
                Console.WriteLine(tr._("Die eingegebenen Kennwörter sind nicht identisch."));
                return false;
            }

            // Only a yes queues the new password; it is written when ChangePasswordSucceeded is
            // called.
            m_saveCredentials = Question(tr._("Möchten Sie das neue Kennwort in der Konfiguration speichern?"));
            if (m_saveCredentials)
            {
                m_passwordTemp = newPassword;
            }

            return true;
        }

        /// <summary>
        /// Reads keys without echo and prints one asterisk per accepted character. Escape yields
        /// null and false, Enter ends input with true, Backspace drops the last character and
        /// erases its asterisk, and other control keys are ignored. Example: a, b, Backspace, c,
        /// Enter returns "ac" with two asterisks left on screen.
        /// </summary>
        private bool GetPassword(out string password)
        {
            password = "";
            while (true)
            {                
                ConsoleKeyInfo key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Escape)
                {
                    password = null;
                    return false;
                }
                else if (key.Key == ConsoleKey.Backspace && password.Length > 0)
                {
                    password = password.Substring(0, (password.Length - 1));
                    Console.Write("\b \b");
                }
                else if (key.Key == ConsoleKey.Enter)
                {
                    Console.WriteLine();
                    break;
                }
                else if (!Char.IsControl(key.KeyChar))
                {
                    password += key.KeyChar;
                    Console.Write("*");
                }
            }
            return true;
        }

        /// <summary>Kennwortänderung war erfolgreich.</summary>
        public void ChangePasswordSucceeded()
        {
            if (m_saveCredentials)
                UpdateConfig();
        }

        private void UpdateConfig()
        {
            // Only queued values are written; a null field leaves the stored setting untouched.
            if (m_usernameTemp != null)
                m_config.SaveStringSetting(USERNAME, m_usernameTemp);
            if (m_passwordTemp != null)
                m_config.SaveStringSetting(PASSWORD, m_passwordTemp);
        }

		/// <summary>Get credentials from user</summary>
		public bool GetCredentials(GetCredentialsParams param, ref string user, out string password, out bool saveAccountCredentials)
        {
            user = null;
            password = null;
            saveAccountCredentials = false;

            // After a failed login a service gives up at once rather than retrying with the same
            // configured credentials.
            if (m_lastLoginFailed && m_isService)
                return false;

            // Creating a new user never uses stored values and always prompts.
            var createNewUser = param.HasFlag(GetCredentialsParams.CreateNewUser);

            Reset();

            // ist das passwort in der config gesetzt?
            bool requestUsername = param.HasFlag(GetCredentialsParams.WithUsername);
            bool requestPassword = true;

            // A stored username is reused only when a username is requested, stored credentials
            // are not being dropped and the stored value is non-empty.
            if (!createNewUser && param.HasFlag(GetCredentialsParams.WithUsername) && !m_dropCredentials && m_config.HasSetting(USERNAME) &&
                !string.IsNullOrEmpty(m_config.GetStringSetting(USERNAME)))
            {
                user = m_config.GetStringSetting(USERNAME);
                requestUsername = false;
            }

            // The stored password follows the same rule independently of the username; an empty
            // stored value counts as missing.
            if (!createNewUser && m_config.HasSetting(PASSWORD) && !m_dropCredentials && !String.IsNullOrEmpty(m_config.GetStringSetting(PASSWORD)))
            {
                password = m_config.GetStringSetting(PASSWORD);
                requestPassword = false;
            }

            // eingabe von username/password
            if (createNewUser)
            {
                if (param.HasFlag(GetCredentialsParams.WithUsername))
                {
                    Console.WriteLine(tr._("Bitte wählen Sie Benutzernamen und Kennwort:"));
                    Console.Write(tr._("Benutzername:"));
                    Console.Write("          ");
                    // The username is read as plain visible text; only the password goes through
                    // the masked GetPassword.
                    user = Console.ReadLine();
                }
                else
                    Console.WriteLine(tr._("Bitte wählen Sie ein Kennwort:"));
                Console.Write(tr._("Kennwort:"));
                Console.Write("              ");
                if (!GetPassword(out password))
                    return false;
                Console.Write(tr._("Kennwort (wiederholen):"));
                Console.Write(" ");
                if (!GetPassword(out string passwordRepeat))
                    return false;

                // A new user gets no save question, so nothing is queued for the config.
                if (password != passwordRepeat)
                {
                    Console.WriteLine(tr._("Die eingegebenen Kennwörter sind nicht identisch."));
                    return false;
                }
            }
            else
            {
                // The login prompt appears only when at least one value is still missing.
                if (requestUsername || requestPassword)
                {
					// A service cannot fill in missing values, so it logs an error and fails.
					if (m_isService)
					{
						Logging.WriteError(tr._("Zugangsdaten nicht vollständig konfiguriert."));
						return false;
					}

					Console.WriteLine(tr._("Bitte melden Sie sich am Repository '{0}' an.", m_serverName));
                    if (param.HasFlag(GetCredentialsParams.WithUsername))
                    {
                        Console.Write(tr._("Benutzername:"));
                        Console.Write(" ");                        
                        // A stored username is echoed after the label instead of being asked for.
                        if (requestUsername)
                            user = Console.ReadLine();
                        else 
                            Console.WriteLine(user);
                    }
                    if (requestPassword)
                    {
                        Console.Write(tr._("Kennwort:"));
                        Console.Write("     ");
                        if (!GetPassword(out password))
                            return false;                        
                    }
                }

                // When machine-level automatic login is possible, the answer goes out to the
                // caller and nothing is queued for the user config.
                if (param.HasFlag(GetCredentialsParams.CanSaveAccountCredentials))
                {
                    // Automatisches Login ist bereits konfiguriert - nie in user config speichern, sondern nur account
                    saveAccountCredentials = Question(tr._("Möchten Sie ein automatisches Login für diesen Computer erlauben?"));
                    m_saveCredentials = false;
                }
                else if (!param.HasFlag(GetCredentialsParams.DenyPasswordSave))
                {
                    // Also asked when both values came from the config; a yes then writes them
                    // back on LoginSucceeded.
                    m_saveCredentials = Question(tr._("Möchten Sie Ihre Zugangsdaten in der Konfiguration speichern?"));
                    if (m_saveCredentials)
                    {
                        // An empty or absent username leaves the stored username untouched.
                        if (!string.IsNullOrEmpty(user))
                            m_usernameTemp = user;
                        m_passwordTemp = password;
                    }
                }
                else
                    m_saveCredentials = false;
            }
            return true;
        }

        public void LoginFailed(bool dropCredentials, bool byAutoConnect, string message)
        {
            if (!String.IsNullOrEmpty(message))
                Console.WriteLine("Error: " + message);

            // Pending values are discarded, so a later LoginSucceeded without a new GetCredentials
            // round writes nothing.
            m_lastLoginFailed = true;
            m_passwordTemp = null;
            m_usernameTemp = null;
            // The flag is overwritten each time: with dropCredentials the next GetCredentials
            // ignores stored values, and without it they are read again.
            m_dropCredentials = dropCredentials;
        }

        public void LoginSucceeded()
        {
            // Clearing both flags lets the next GetCredentials use the config again; queued
            // credentials are then written if the user agreed.
            m_lastLoginFailed = false;
            m_dropCredentials = false;
            
            if (m_saveCredentials)
                UpdateConfig();
        }

        public T PerformBackgroundAction<T>(string name, bool canCancel, Func<IProgressStatus, T> action)
        {
            // Runs the action synchronously on the calling thread with the shared console progress
            // reporter.
            return action(ConsoleProgressStatus.Instance);
        }

        public bool Question(string question)
        {
            // A service never prompts and answers no.
            if (m_isService)
                return false;

            string yes = tr._("Ja");
            string no = tr._("Nein");
            string yesShort = tr2.C_("Kürzel für ja", "j");
            string noShort = tr2.C_("Kürzel für nein", "n");
            string answer;
            do
            {
                // The asterisk marks the default, so an empty line counts as no. Input is
                // lower-cased and compared with the full words and the short forms, and any other
                // answer repeats the question. Example: "J" becomes "j" and, with the untranslated
                // short form "j", returns true.
                Console.Write(question + $" [{yes}/*{no}]:");
                answer = Console.ReadLine().ToLower();
                if (answer == "" || answer == no.ToLower() || answer == noShort.ToLower())
                    return false;
            }
            while ((answer != yes.ToLower()) && (answer != yesShort.ToLower()));
            return true;
        }

        public bool QuestionCancel(string question, out bool doCancel)
        {
            doCancel = false;

            // A service answers cancel without prompting.
            if (m_isService)
            {
                doCancel = true;
                return false;
            }

            string yes = tr._("Ja");
            string no = tr._("Nein");
            string cancel = tr._("Abbruch");
            string yesShort = tr2.C_("Kürzel für ja", "j");
            string noShort = tr2.C_("Kürzel für nein", "n");
            string cancelShort = tr2.C_("Kürzel für abbruch", "a");            
            string answer;
            do
            {
                Console.Write(question + $" [{yes}/{no}/*{cancel}]:");
                answer = Console.ReadLine().ToLower();
                // An empty line or the cancel word selects cancel, the default marked by the
                // asterisk; no returns false without cancel, and anything other than yes asks
                // again.
                if (answer == "" || answer == cancel.ToLower() || answer == cancelShort.ToLower())
                {
                    doCancel = true;
                    return false;
                }
                if (answer == no.ToLower() || answer == noShort.ToLower())
                    return false;
            }
            while ((answer != yes.ToLower()) && (answer != yesShort.ToLower()));
            return true;
        }

        public void ShowError(string message)
        {
            Console.WriteLine("Error: " + message);
        }

        /// <summary>
        /// Prints the message the same way as ShowError.
        /// </summary>
        public void ShowChangePasswordError(string message, UserManagementPasswordPolicy pwdPol)
        {
            ShowError(message);
        }

        public void ShowInfo(string message)
        {
            Console.WriteLine("Info: " + message);
        }

		public bool GetSecondFactor(GetSecondFactorParams param, out string secondFactor, out bool trustDevice)
		{
			secondFactor = null;
            trustDevice = false;

            // Second-factor input needs a person at the console, so a service logs an error and
            // fails.
            if (m_isService)
            {
                Logging.WriteError(tr._("2-Faktor-Authentifizierung als Dienst nicht möglich."));
                return false;
            }

            Console.WriteLine(tr._("2-Faktor-Authentifizierung für '{0}' erforderlich.", m_serverName));
            Console.Write(tr._("Validierungscode:"));
            Console.Write(" ");
            // The code is read as visible text; an empty line cancels with false.
            secondFactor = Console.ReadLine();

            if (String.IsNullOrEmpty(secondFactor))
                return false;

            // The trust-device question is asked only when the caller's flags allow it.
            if (param.HasFlag(GetSecondFactorParams.CanTrustDevice))
                trustDevice = Question(tr._("Auf diesem Computer nicht mehr nach Codes beim Login fragen?"));

            return true;
        }

		/// <summary>
		/// Guides the user through adding info.Key to an authenticator app, then reads the code the
		/// app shows so the setup can be confirmed.
		/// </summary>
		public bool InitSecondFactor(GetSecondFactorParams param, MelnoTec.DMS.Connection.Types.SecondFactorInfo info, out string secondFactor)
		{
			secondFactor = null;

			if (m_isService)
			{
				Logging.WriteError(tr._("2-Faktor-Authentifizierung als Dienst nicht möglich."));
				return false;
			}

            Console.WriteLine(tr._("2-Faktor-Authentifizierung für '{0}'.", m_serverName));
            Console.WriteLine(tr._("Zum Fortfahren ist die Einrichtung einer 2-Faktor-Authentifizierung erforderlich. Befolgen Sie hierfür die folgende Anleitung:"));
            Console.WriteLine(" - " + tr._("Installieren Sie eine kompatible OATH-TOTP Authenticator-App wie z.B. Microsoft Authenticator oder Google Authenticator.", m_serverName));
            Console.WriteLine(" - " + tr._("Fügen Sie den Schlüssel {0} in Ihre Authenticator-App ein. Leerzeichen sowie Groß-/Kleinschreibung spielen keine Rolle.", info.Key));
            Console.WriteLine(" - " + tr._("Die Authenticator-App wird Ihnen einen Code präsentieren. Tragen Sie diesen in das Eingabefeld ein und bestätigen Sie damit die Einrichtung."));
            Console.Write(tr._("Validierungscode:"));
            Console.Write(" ");
            secondFactor = Console.ReadLine();

            // An empty code aborts the setup with false.
            if (String.IsNullOrEmpty(secondFactor))
                return false;

            return true;
        }
    }
}
