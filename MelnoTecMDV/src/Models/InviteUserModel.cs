/*
 * Creates a user account on the server of a given home folder, grants that user rights on the
 * folder and sends an invitation mail. Confirm runs the steps in order. CheckInput validates the
 * bound fields, then a progress job creates the user and fills in its Id. SetCredentials needs
 * that Id to add a folder rule, and then the invitation is sent. A failed creation stops
 * everything, while a failed rights assignment asks the operator whether to continue.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using CredObjectType = MelnoTec.DMS.Connection.Types.CredObjectType;
using System.Text.RegularExpressions;
using TorroNix.SystemItems;
using System.Net.Mail;
using MelnoTec.SME.GUI;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;
using MelnoTec.DMS.Connection;
using static MelnoTec.Common.tr;

namespace TorroNix.Models
{
    partial class InviteUserModel : ViewModelBase
    {
        /// <summary>
        /// Its Id is the resource that receives the new rights, and its Connection serves every
        /// server call in this class.
        /// </summary>
        FolderItem m_userHomeDirectory;
        /// <summary>
        /// The Unix epoch as a DateTime, passed as the new user's Expires value.
        /// </summary>
        readonly DateTime ExpiresDbNullValue = DateTimeOffset.FromUnixTimeSeconds(0).DateTime;

        public InviteUserModel(FolderItem homeDirectory)
        {
            // AllowWriteAccess starts false, so a new user gets read rights only unless the
            // operator opts in.
            m_userHomeDirectory = homeDirectory ?? throw new ArgumentNullException(nameof(homeDirectory));
            AllowWriteAccess = false;
        }

        SystemConnection Connection => m_userHomeDirectory?.Connection;

        public ISMEHelperService HelperService => GetService<ISMEHelperService>();

        public string UserName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string DisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string MailAddress
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Password
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool AllowWriteAccess
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string UserHomeDirectory => m_userHomeDirectory?.DisplayPath;

        [Command]
        public void Confirm()
        {
            // Validation stops at the first failing check, and the warning shows its reason, or a
            // generic request for all required fields if the reason is empty.
            if (!CheckInput(out var error))
            {
                var message = string.IsNullOrEmpty(error)
                    ? $"{_("Es müssen alle erforderlichen Informationen bereitgestellt werden.")}"
                    : _("Die Eingaben sind fehlerhaft: {0}", error);
                Message.Warning(HelperService, message);
                return;
            }

            // DisplayName falls back to UserName. The account must change its password at first
            // login and stores the mail address and home folder Id as entity attributes.
            var user = new UserManagementUser
            {
                Name = UserName,
                DisplayName = !String.IsNullOrEmpty(DisplayName) ? DisplayName : UserName,
                Enabled = true,
                Expires = ExpiresDbNullValue,
                PasswordChangeForced = true,
                PasswordPolicyName = "Standard",
                ParentGroups = Array.Empty<string>(),
                CustomIds = Array.Empty<UserManagementCustomId>(),
                Password = Password,
                HasPassword = true,
                EntityAttributes = new Dictionary<string, string>
                {
                    { "Email", MailAddress },
                    { DmsProperty.EntityHomeDir.Id, m_userHomeDirectory?.Id },
                }
            };

            try
            {
                // The Id returned by CreateUser is written into user, and both SetCredentials and
                // the invitation rely on it.
                ProgressWrapper.RunJob(HelperService, $"{_("Benutzer anlegen …")}", a => user.Id = Connection.CreateUser(user), ProgressWindow.Options.Indeterminate);
            }
            catch (Exception ex)
            {
                // The inner exception of a ContainerException carries the DMS error type, and
                // password policy or rejection errors show the server's SubMessage. Returning here
                // skips both the rights and the mail.
                if (ex is ContainerException)
                    ex = ex.InnerException;

                var submsg = ex.Message;
                if(ex is DMSException)
                {
                    var dex = ex as DMSException;
                    if (dex.Type == RequestResultType.passwordPolicy ||
                        dex.Type == RequestResultType.passwordRejected)
                    {
                        submsg = dex.SubMessage;
                    }
                }
                Message.ErrorBox(HelperService, _("Der Benutzer \"{0}\" konnte nicht erstellt werden. {1}", UserName, submsg));
                return;
            }

            try
            {
                // On failure the error is logged and the operator is asked whether to invite
                // anyway. Any answer but Yes returns with the created user kept and the dialog
                // left open.
                SetCredentials(user.Id);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                if (Message.Question(HelperService, _("Mindestens eine der gewünschten Eigenschaften konnte nicht dem Benutzer zugewiesen werden: {0}\nMöchten Sie den Benutzer trotzdem einladen?", ex.Unwrap().Message)) != System.Windows.MessageBoxResult.Yes)
                    return;
            }

            try
            {
                // The job cannot be cancelled. Here only passwordPolicy errors use the SubMessage.
                ProgressWrapper.RunJob(HelperService, $"{_("Einladungsmail versenden …")}", a => BgJobs.InviteUser(a, Connection, user), ProgressWindow.Options.Indeterminate | ProgressWindow.Options.NoCancel);
            }
            catch (Exception ex)
            {
                if (ex is ContainerException)
                    ex = ex.InnerException;

                var submsg = ex.Unwrap().Message;
                if (ex is DMSException && (ex as DMSException).Type == RequestResultType.passwordPolicy)
                    submsg = (ex as DMSException).SubMessage;

                Message.ErrorBox(HelperService, _("Die Einladung für den neuen Benutzer konnte nicht versendet werden. {0}", submsg));
                Logging.WriteException(ex);
            }
            finally
            {
                // Clears the typed password whether or not the mail was sent. The info message and
                // Close follow in both cases.
                Password = null;
            }

            Message.Info(HelperService, $"{_("Der neue Benutzer wurde erfolgreich geladen. Ihm wird eine E-Mail gesendet, in der er gebeten wird, ein Kennwort für den neuen Zugang einzugeben. Bitte bewahren Sie Ihr Passwort gut auf, damit Sie sehen können, wenn der neue Benutzer ein neues Kennwort eingibt.")}");

            Close();
        }

        /// <summary>
        /// Paired with Confirm by the DevExpress command naming convention, so Confirm is enabled
        /// only while the required fields are filled.
        /// </summary>
        public bool CanConfirm() => HasRequiredInput;

        [Command]
        public void Close()
        {
            HelperService.CloseWindow();
        }

        /// <summary>
        /// Name and mail need non-whitespace text, while a password of only spaces still counts as
        /// present.
        /// </summary>
        bool HasRequiredInput => !String.IsNullOrWhiteSpace(UserName) && 
                                 !String.IsNullOrWhiteSpace(MailAddress) && 
                                 !String.IsNullOrEmpty(Password);

        /// <summary>
        /// The cheap checks run first, and the uniqueness check, which fetches every user from the
        /// server, comes last.
        /// </summary>
        bool CheckInput(out string error)
        {
            error = String.Empty;

            if (String.IsNullOrWhiteSpace(UserName))
            {
                error = _("Es wurde kein Benutzername angegeben.");
                return false;
            }

            if (String.IsNullOrWhiteSpace(MailAddress))
            {
                error = _("Es wurde keine Mail Adresse angegeben.");
                return false;
            }

            if (String.IsNullOrEmpty(Password))
            {
                error = _("Es wurde kein Password angegeben.");
                return false;
            }

            // The name is matched case-insensitively and without trimming.
            if (!Regex.IsMatch(UserName, DmsMaintenance.tools.regexAllowdeUserInput, RegexOptions.IgnoreCase))
            {
                error = _("Ungültiger Benutzername.");
                return false;
            }

            if (!CheckMailAddressValid())
            {
                error = _("Die angegebene E-Mail Adresse ist ungültig.");
                return false;
            }

            if (!CheckUserNameUnique())
            {
                error = _("Der Benutzername \"{0}\" existiert bereits.", UserName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Valid means MailAddress can parse the text. Any exception other than FormatException is
        /// logged and also counts as invalid.
        /// </summary>
        bool CheckMailAddressValid()
        {
            if (String.IsNullOrWhiteSpace(MailAddress))
                return false;

            try
            {
                var mailAddr = new MailAddress(MailAddress);
            }
            catch (FormatException)
            {
                return false;
            }
            catch(Exception ex)
            {
                Logging.WriteException(ex);
                return false;
            }

            return true;
        }

        bool CheckUserNameUnique()
        {
            try
            {
                // Trailing spaces are removed before an exact, case-sensitive comparison, so "anna
                // " clashes with "anna" but "Anna" does not. If the list cannot be fetched, the
                // name is treated as taken.
                var userName = UserName.TrimEnd();
                var users = Connection.GetAllUser();
                return users.All(a => !String.Equals(a.Name, userName));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// The invited user's rights on the home folder: reading it (folder and files), and with AllowWriteAccess also
        /// adding, changing, versioning and deleting there.
        /// </summary>
        private Credential[] GetAllowedCredentials() => AllowWriteAccess
            ? new[] { Credential.ReadFolder, Credential.Read, Credential.Create, Credential.Write, Credential.Version, Credential.ModifyFolder, Credential.Delete }
            : new[] { Credential.ReadFolder, Credential.Read };

        /// <summary>
        /// Appends one rule for the new user to the folder's existing rules and saves the whole
        /// list with its inheritance flag unchanged. The user is found by Id among entity
        /// credential objects, so this needs the Id from CreateUser. If there is no match it
        /// throws, and Confirm turns that into the continue question.
        /// </summary>
        void SetCredentials(string userId)
        {
            var cid = userId;

            var rules = Connection.GetCredRules(m_userHomeDirectory.Id, out var inheriting, out var inherited).ToList();
            var cred_obj = Connection.GetCredObjects(null, CredObjectType.Entity).FirstOrDefault(a => string.Equals(a.Id, cid));
            if (cred_obj == null)
                throw new Exception(_("Der neu angelegte Benutzer konnte nicht gefunden werden."));

            // The rule is marked inheritable and denies nothing.
            rules.Add(new CredRule
            {
                Object = cred_obj,
                ResourceId = m_userHomeDirectory.Id,
                Inheritable = true,
                Inherited = false,
                Allowed = GetAllowedCredentials(),
                Denied = Array.Empty<Credential>(),
            });
            Connection.SaveCredRules(m_userHomeDirectory.Id, rules.ToArray(), inheriting);
        }
    }
}
