/*
 * Holds one SMTP account's editable settings for a WPF view and converts them to and from
 * SmtpConnectionConfiguration. Values come in through the constructors or UpdateData, which fill
 * the bindable properties and end with SaveState to record a baseline. CompareState later reports
 * edits against that baseline, and ToConnData packs the current values for sending back. Server
 * passwords and client secrets stay masked until a Disable…Placeholder command marks them altered,
 * and only altered values are sent. The S/MIME certificate and key are loaded from PEM files, each
 * tracked by Set and Changed flags that drive the UI messages and validity checks.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace TorroNix.Config
{
    internal class SmtpServerSettings : MailServerSettings
    {
        #region Constructors

        /// <summary>
        /// With fromServer true, the password and secret show eight mask characters and count as
        /// not altered, so an untouched mask is never sent. With fromServer false, they start empty
        /// and count as altered, so whatever the user types is sent.
        /// </summary>
        public SmtpServerSettings(MailSettingsModel parent, string name, bool fromServer = false)
            : base(parent, name, fromServer)
        {
            // Port 25 is only a starting value, and UpdateData overwrites it when loading from a
            // server configuration.
            Port = 25;
            ShowPasswordInClear = false;
            PasswordAltered = !fromServer;

            SecretAltered = !fromServer;
            Password = fromServer ? new string('●', 8) : string.Empty;
            OAuthClientSecret = fromServer ? new string('●', 8) : string.Empty;

            DisplayName = CreateDisplayName();
            HidePassword = IsReadOnly;
            // AuthType is set last, and Basic does not run the Office 365 URL defaulting in its
            // setter.
            AuthType = AuthType.Basic;
        }

        /// <summary>
        /// A null configuration gives an empty name, and UpdateData then resets every field to its
        /// empty or Basic state.
        /// </summary>
        public SmtpServerSettings(MailSettingsModel parent, SmtpConnectionConfiguration scc)
            : this(parent, scc?.Name ?? string.Empty, true)
        {
            UpdateData(scc);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Copies a server configuration into the properties, using empty or default values for
        /// each missing section, then calls SaveState so the loaded values become the unchanged
        /// baseline.
        /// </summary>
        public void UpdateData(SmtpConnectionConfiguration scc)
        {
            // A blank server display name falls back to CreateDisplayName, so the name is never
            // left empty.
            DisplayName = !string.IsNullOrWhiteSpace(scc?.DisplayName) ? scc.DisplayName : CreateDisplayName();

            if (scc?.Server != null)
            {
                Url = scc.Server.Url;
                Port = scc.Server.Port;
                UseSsl = scc.Server.UseSsl;
            }
            else
            {
                Url = string.Empty;
                // A null port here becomes 0 in ToConnData through GetValueOrDefault.
                Port = null;
                UseSsl = false;
            }

            if (scc?.User != null)
            {
                UserName = scc.User.UserName;
                SenderDisplayName = scc.User.SenderDisplayName;
                SenderAddress = scc.User.SenderAddress;
            }
            else
            {
                UserName = string.Empty;
                SenderDisplayName = string.Empty;
                SenderAddress = string.Empty;
            }

            if (scc?.OAuth != null && scc.OAuth.ClientCredentials != null)
            {
                // Only ClientSecretSet == true selects the secret mode, and false or null selects
                // the certificate mode.
                AuthType = scc.OAuth.ClientCredentials.ClientSecretSet == true ? AuthType.Office365ClientSecret : AuthType.Office365ClientCert;
                OAuthTenantId = scc.OAuth.ClientCredentials.TenantId;
                OAuthClientId = scc.OAuth.ClientCredentials.ClientId;

                // OAuth sender values replace the user-section sender values copied just above.
                SenderAddress = scc.OAuth.SenderAddress;
                SenderDisplayName = scc.OAuth.SenderDisplayName;
                OAuthClientCertificatePem = scc.OAuth.ClientCredentials.CertificatePem;
            }
            else
            {
                AuthType = AuthType.Basic;
                OAuthTenantId = string.Empty;
                OAuthClientId = string.Empty;
                // The secret is cleared only when there is no OAuth section. When there is one,
                // the constructor's mask stays in OAuthClientSecret.
                OAuthClientSecret = string.Empty;

                // Keeps the sender values from the user section and only turns null into empty.
                SenderAddress = SenderAddress ?? string.Empty;
                SenderDisplayName = SenderDisplayName ?? string.Empty;

                OAuthClientCertificatePem = string.Empty;
            }

            // The password is shown only for Basic auth in an editable entry.
            HidePassword = IsReadOnly || !UseBasicAuth;

            SMimeCertPem = scc?.SMime?.CertPem;
            SMimePrivateKeyPem = scc?.SMime?.PrivateKeyPem;
            SMimeThumbprint = scc?.SMime?.Thumbprint;
            SMimeNotAfter = scc?.SMime?.NotAfter;
            SMimeSubject = scc?.SMime?.Subject;
            // A missing S/MIME section leaves both Set flags false. The Changed flags are then
            // cleared, because freshly loaded data has no pending S/MIME edits.
            SMimeCertPemSet = scc?.SMime?.CertKeyPemSet ?? false;
            SMimePrivateKeyPemSet = scc?.SMime?.PrivateKeyPemSet ?? false;
            SMimeCertPemChanged = false;
            SMimePrivateKeyPemChanged = false;

            // Must run last so the snapshot includes every value assigned above.
            SaveState();
        }

        #endregion Public Methods

        #region Nonpublic Methods

        /// <summary>
        /// Returns true only when the current values match the snapshot from SaveState, stopping at
        /// the first difference. Anything not checked here is left to base.CompareState.
        /// </summary>
        protected override bool CompareState()
        {
            if (!UtilityFunctions.NullEmptyEquals(Url, m_lastUrl))
            {
                return false;
            }

            if (Port != m_lastPort)
            {
                return false;
            }

            if (UseSsl != m_lastUseSsl)
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(UserName, m_lastUserName))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(SenderDisplayName, m_lastSenderDisplayName))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(SenderAddress, m_lastSenderAddress))
            {
                return false;
            }

            // the next to are a trigger to contain changes anyways.
            if (SMimePrivateKeyPemChanged || SMimeCertPemChanged)
            {
                return false;
            }

            // A change in the altered flag alone counts as an edit. For example,
            // DisablePlaceholder on a server entry turns false into true even when the password
            // field is left empty.
            if (PasswordAltered != m_lastPasswordAltered)
            {
                return false;
            }

            // The password text is compared only once it is altered, because an unaltered value is
            // still the mask.
            if (PasswordAltered && !UtilityFunctions.NullEmptyEquals(Password, m_lastPassword))
            {
                return false;
            }

            // _authType is the snapshot of AuthType, so switching sign-in mode counts as a change.
            if (AuthType != _authType)
            {
                return false;
            }

            if (SecretAltered != _lastOuathClientSecretAltered)
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(OAuthClientId, _ouathClientId))
            {
                return false;
            }

            // The secret text is compared only once it is altered, for the same reason as the
            // password.
            if (SecretAltered && !UtilityFunctions.NullEmptyEquals(OAuthClientSecret, _ouathClientSecret))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(OAuthTenantId, _ouathTenantId))
            {
                return false;
            }

            return base.CompareState();
        }

        /// <summary>
        /// Records the current values as the baseline for CompareState. The base class then records
        /// its own part.
        /// </summary>
        protected override void SaveState()
        {
            m_lastUrl = Url;
            m_lastPort = Port;
            m_lastUseSsl = UseSsl;

            m_lastUserName = UserName;
            m_lastPassword = Password;
            m_lastPasswordAltered = PasswordAltered;

            m_lastSenderDisplayName = SenderDisplayName;
            m_lastSenderAddress = SenderAddress;

            _authType = AuthType;
            _ouathClientId = OAuthClientId;
            _ouathClientSecret = OAuthClientSecret;
            _lastOuathClientSecretAltered = SecretAltered;
            _ouathTenantId = OAuthTenantId;

            base.SaveState();
        }

        /// <summary>
        /// The Basic branch sends credentials in User and an empty OAuth block. The Office 365
        /// branches send an empty User block and fill ClientCredentials. Passwords and secrets are
        /// sent only when altered, with the matching *Set flag telling the receiver whether to
        /// apply them. The S/MIME *Set flags carry the Changed flags, so a reset sends a null PEM
        /// with the flag true.
        /// </summary>
        public SmtpConnectionConfiguration ToConnData() => new SmtpConnectionConfiguration
        {
            DisplayName = DisplayName, // never changes
            Name = Name, // never changes
            Server = new SmtpServerConfiguration // always from server
                       {
                           Url = Url,
                           Port = Port.GetValueOrDefault(),
                           UseSsl = UseSsl
                       },

            // always from server - processed below.
            User = AuthType switch
            {
                AuthType.Basic =>
                    new SmtpUserConfiguration // always from server
                    {
                        UserName = UserName,
                        Password = PasswordAltered ? Password : string.Empty,
                        PasswordSet = PasswordAltered,
                        SenderDisplayName = SenderDisplayName,
                        SenderAddress = SenderAddress,
                    },

                AuthType.Office365ClientSecret => new SmtpUserConfiguration { },

                AuthType.Office365ClientCert => new SmtpUserConfiguration { },

                _ => null,
            },

            // always from server - processed below.
            OAuth = AuthType switch
            {
                AuthType.Basic =>
                        new
                        SmtpOAuthConfiguration // always from server
                        {
                        },

                AuthType.Office365ClientSecret =>
                        new
                        SmtpOAuthConfiguration // always from server
                        {
                            ClientCredentials = new SmtpOAuthClientCredentialsConfiguration
                            {
                                ClientId = OAuthClientId,
                                ClientSecret = SecretAltered ? OAuthClientSecret : string.Empty,
                                ClientSecretSet = SecretAltered,
                                CertificatePem = string.Empty,
                                TenantId = OAuthTenantId,
                            },
                            SenderAddress = SenderAddress,
                            SenderDisplayName = SenderDisplayName,
                        },

                AuthType.Office365ClientCert =>
                        new
                        SmtpOAuthConfiguration // always from server
                        {
                            ClientCredentials = new SmtpOAuthClientCredentialsConfiguration
                            {
                                ClientId = OAuthClientId,
                                ClientSecret = string.Empty,
                                ClientSecretSet = true,
                                CertificatePem = OAuthClientCertificatePem,
                                TenantId = OAuthTenantId,
                            },
                            SenderAddress = SenderAddress,
                            SenderDisplayName = SenderDisplayName,
                        }, 

                 _ => null,
            },
            SMime = new SMIMECertificate()
            {
                CertPem = SMimeCertPem,
                PrivateKeyPem = SMimePrivateKeyPem,
                CertKeyPemSet = SMimeCertPemChanged,
                PrivateKeyPemSet = SMimePrivateKeyPemChanged
            }
        };

        /// <summary>
        /// Joins the compared fields into one string and hashes it. Null fields print as empty in
        /// the interpolation.
        /// </summary>
        public override int GetHashCode() => $"{Url}-{Port}-{UserName}-{Password}-{OAuthClientId}-{OAuthTenantId}-{OAuthClientSecret}-{OAuthClientCertificatePem}-{SMimeCertPem}-{SMimePrivateKeyPem}".GetHashCode();

        /// <summary>
        /// base.Equals must agree first, then each field is compared in turn. Password and secret
        /// are compared as they stand, mask included.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            if (obj is not SmtpServerSettings other)
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(Url, other.Url))
            {
                return false;
            }

            if (Port != other.Port)
            {
                return false;
            }

            if (UseSsl != other.UseSsl)
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(UserName, other.UserName))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(Password, other.Password))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(SenderDisplayName, other.SenderDisplayName))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(SenderAddress, other.SenderAddress))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(OAuthClientId, other.OAuthClientId))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(OAuthTenantId, other.OAuthTenantId))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(OAuthClientSecret, other.OAuthClientSecret))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(OAuthClientCertificatePem, other.OAuthClientCertificatePem))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(SMimePrivateKeyPem, other.SMimePrivateKeyPem))
            {
                return false;
            }

            if (!UtilityFunctions.NullEmptyEquals(SMimeCertPem, other.SMimeCertPem))
            {
                return false;
            }

            return true;
        }

        #endregion Nonpublic Methods

        #region User Properties

        /// <summary>
        /// Choosing either Office 365 mode on an entry with no URL fills in the Office 365 SMTP
        /// host with port 587. An existing URL is kept.
        /// </summary>
        public AuthType AuthType
        {
            get => GetValue<AuthType>();
            set
            {
                SetValue(value);

                if(value == AuthType.Office365ClientSecret || value == AuthType.Office365ClientCert)
                {
                    if (string.IsNullOrEmpty(Url))
                    {
                        Url = "smtp.office365.com";
                        Port = 587;
                    }
                }
            }
        }
        public bool HasOAuthPermission { get => GetValue<bool>(); set => SetValue(value); }
        public bool HasSMime { get => GetValue<bool>(); set => SetValue(value); }
        /// <summary>
        /// Setting false does nothing, and setting true switches AuthType only when it differs. All
        /// three mode flags are then raised because each is derived from AuthType. The same applies
        /// to UseClientSecret and UseClientCert.
        /// </summary>
        public bool UseBasicAuth
        {
            get => AuthType == AuthType.Basic;
            set
            {
                if (value && AuthType != AuthType.Basic)
                {
                    AuthType = AuthType.Basic;
                    HidePassword = false;
                    RaisePropertiesChanged(nameof(UseBasicAuth), nameof(UseClientSecret), nameof(UseClientCert), nameof(AreCredentialsInvalid), nameof(IsValid));
                }
            }
        }

        public bool UseClientSecret
        {
            get => AuthType == AuthType.Office365ClientSecret;
            set
            {
                if (value  && AuthType != AuthType.Office365ClientSecret)
                {
                    AuthType = AuthType.Office365ClientSecret;

                    HidePassword = true;
                    RaisePropertiesChanged(nameof(UseBasicAuth), nameof(UseClientSecret), nameof(UseClientCert), nameof(AreCredentialsInvalid), nameof(IsValid));
                }
            }
        }

        public bool UseClientCert
        {
            get => AuthType == AuthType.Office365ClientCert;
            set
            {
                if (value && AuthType != AuthType.Office365ClientCert)
                {
                    AuthType = AuthType.Office365ClientCert;

                    HidePassword = true;
                    RaisePropertiesChanged(nameof(UseBasicAuth), nameof(UseClientSecret), nameof(UseClientCert), nameof(AreCredentialsInvalid), nameof(IsValid));
                }
            }
        }

        public string Url { get => GetValue<string>(); set => SetValue(value); }

        public int? Port { get => GetValue<int?>(); set => SetValue(value); }

        public bool UseSsl { get => GetValue<bool>(); set => SetValue(value); }

        public string UserName { get => GetValue<string>(); set => SetValue(value); }

        public string Password { get => GetValue<string>(); set => SetValue(value); }

        /// <summary>
        /// A read-only entry always keeps the password hidden, whatever value is assigned.
        /// </summary>
        public bool HidePassword { get => GetValue<bool>(); set => SetValue(value || IsReadOnly); }

        public string SenderDisplayName { get => GetValue<string>(); set => SetValue(value); }

        public string SenderAddress { get => GetValue<string>(); set => SetValue(value); }

        // required for flagging the password being empty by intention.
        public bool PasswordAltered { get => GetValue<bool>(); set => SetValue(value); }
        /// <summary>
        /// Works like PasswordAltered for the OAuth client secret and decides whether ToConnData
        /// sends the secret.
        /// </summary>
        public bool SecretAltered { get => GetValue<bool>(); set => SetValue(value); }
        public bool ShowPasswordInClear { get => GetValue<bool>(); set => SetValue(value); }

        // Ouath authentication
        public string OAuthClientId { get => GetValue<string>(); set => SetValue(value); }

        public string OAuthClientSecret { get => GetValue<string>(); set => SetValue(value); }

        public string OAuthClientCertificatePem { get => GetValue<string>(); set => SetValue(value); }

        public string OAuthTenantId { get => GetValue<string>(); set => SetValue(value); }

        #endregion User Properties

        #region Smime Properties

        /// <summary>
        /// SetValue returns true only when the value changes, so AreCredentialsInvalid, which
        /// depends on both PEMs, is re-raised only on a real change.
        /// </summary>
        public string SMimeCertPem
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value))
                {
                    RaisePropertiesChanged(nameof(AreCredentialsInvalid));
                }
            }
        }

        public string SMimePrivateKeyPem
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value))
                {
                    RaisePropertiesChanged(nameof(AreCredentialsInvalid));
                }
            }
        }

        /// <summary>
        /// SMimeSet is derived from this flag, so it is raised alongside it.
        /// </summary>
        public bool SMimeCertPemSet
        {
            get => GetValue<bool>();
            set
            {
                if (SetValue(value))
                {
                    RaisePropertyChanged(nameof(SMimeSet));
                }
            }
        }

        public bool SMimeCertPemChanged
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool SMimePrivateKeyPemSet
        {
            get => GetValue<bool>();
            set
            {
                if (SetValue(value))
                {
                    RaisePropertyChanged(nameof(SMimeSet));
                }
            }
        }
        /// <summary>
        /// True when the server holds, or the user loaded, at least one half of the S/MIME pair.
        /// </summary>
        public bool SMimeSet => SMimePrivateKeyPemSet || SMimeCertPemSet;

        public bool SMimePrivateKeyPemChanged
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string SMimeThumbprint { get => GetValue<string>(); set => SetValue(value); }
        public string SMimeSubject { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? SMimeNotAfter { get => GetValue<DateTime?>(); set => SetValue(value); }

        #endregion Smime Properties

        #region UI Properties

        /// <summary>
        /// Three states: no certificate, a certificate loaded from the server (Set and not
        /// Changed), or a newly picked one (Set and Changed).
        /// </summary>
        public string SMimeCertMessage
            => SMimeCertPemSet
                ? SMimeCertPemChanged
                    ? tr._("new Certificate")
                    : tr._("Certificate set")
                : tr._("No Certificate set");

        public string SMimePrivateKeyMessage
            => SMimePrivateKeyPemSet
                ? SMimePrivateKeyPemChanged
                    ? tr._("new Private Key")
                    : tr._("Private Key set")
                : tr._("No Private Key set");

        public string EmptyCert => tr._("No data from server.");
        /// <summary>
        /// Shows "Pending Changes" only while an edit is pending and a half is still set. After
        /// resetting both halves it is empty.
        /// </summary>
        public string NullTextSMime => (SMimePrivateKeyPemChanged || SMimeCertPemChanged) && (SMimePrivateKeyPemSet || SMimeCertPemSet) ? tr._("Pending Changes") : string.Empty;
        /// <summary>
        /// The chosen sign-in lacks what it needs (Microsoft 365: tenant and client id, the secret or the certificate),
        /// or only one half of a changed S/MIME pair (certificate, private key) is there.
        /// </summary>
        public bool AreCredentialsInvalid =>
            (AuthType != AuthType.Basic && (string.IsNullOrEmpty(OAuthTenantId) || string.IsNullOrEmpty(OAuthClientId)))
            || (AuthType == AuthType.Office365ClientSecret && string.IsNullOrEmpty(OAuthClientSecret))
            || (UseClientCert && string.IsNullOrEmpty(OAuthClientCertificatePem))
            || ((SMimeCertPemChanged || SMimePrivateKeyPemChanged) && string.IsNullOrEmpty(SMimeCertPem) != string.IsNullOrEmpty(SMimePrivateKeyPem));

        /// <summary>
        /// The certificate can be managed only in client-certificate mode and once a certificate
        /// PEM exists.
        /// </summary>
        public bool ManageCertificateVisible => !string.IsNullOrEmpty(OAuthClientCertificatePem) && UseClientCert;

        [Command(CanExecuteMethodName = nameof(CanGenerateCertificate))]
        public void GenerateCertificate()
        {
            Parent.GenerateCertificate(this);
        }

        /// <summary>
        /// Generating requires a saved server entry, so unsaved edits block it.
        /// </summary>
        public bool CanGenerateCertificate()
        {
            return UseClientCert && FromServer && !HasChanges;
        }

        /// <summary>
        /// Resolved through GetService on every access.
        /// </summary>
        private ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

        [Command]
        public void SaveCertificate()
        {
            SaveFileDialog saveFileDialog1 = new()
            {
                Filter = $"PEM Files (*.pem)|*.pem",
                RestoreDirectory = true,
                OverwritePrompt = true,
                Title = tr._("Save Certificate")
            };

            if (saveFileDialog1.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            var fileName = saveFileDialog1.FileName;

            Parent.CreatePemFile(fileName, OAuthClientCertificatePem);
        }

        [Command]
        public void SelectCert()
        {
            // An empty file still counts as a change, but it leaves SMimeCertPemSet false.
            if (SelectPem(out var result))
            {
                SMimeCertPem = result;
                SMimeCertPemChanged = true;
                SMimeCertPemSet = !string.IsNullOrEmpty(SMimeCertPem);

                // Subject, thumbprint and expiry described the previous certificate, so they are
                // cleared.
                ClearSmimeMetadata();

                RaisePropertiesChanged(nameof(SMimeCertPem), nameof(AreCredentialsInvalid));
            }
        }

        [Command]
        public void ResetCert()
        {
            SMimeCertPem = null;
            SMimeCertPemChanged = true;
            SMimeCertPemSet = false;

            ClearSmimeMetadata();

            RaisePropertiesChanged(nameof(SMimeCertPem), nameof(AreCredentialsInvalid));
        }

        public bool CanResetCert()
        {
            return SMimeCertPemSet;
        }

        [Command]
        public void SelectPrivateKey()
        {
            if (SelectPem(out var result))
            {
                SMimePrivateKeyPem = result;
                SMimePrivateKeyPemChanged = true;
                SMimePrivateKeyPemSet = !string.IsNullOrEmpty(SMimePrivateKeyPem);

                ClearSmimeMetadata();

                RaisePropertiesChanged(nameof(SMimePrivateKeyPem), nameof(AreCredentialsInvalid));
            }
        }

        [Command]
        public void ResetPrivateKey()
        {
            SMimePrivateKeyPem = null;
            SMimePrivateKeyPemChanged = true;
            SMimePrivateKeyPemSet = false;

            ClearSmimeMetadata();

            RaisePropertiesChanged(nameof(SMimePrivateKeyPem), nameof(AreCredentialsInvalid));
        }

        /// <summary>
        /// Returns true with the file text only when a chosen file is read. A missing file shows a
        /// message, a read error is only logged, and in both cases result is null.
        /// </summary>
        private bool SelectPem(out string result)
        {
            var openfiledialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = $"{tr._("Files")} (*.pem)|*.pem|{tr._("All Files")} (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true
            };

            if (openfiledialog.ShowDialog().GetValueOrDefault())
            {
                var filename = openfiledialog.FileName;

                if (!File.Exists(filename))
                {
                    HelperService.ShowMessage(
                        tr._("File does not exist."),
                        tr._(TranslationStrings.Error),
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk,
                        MessageBoxResult.None);
                }
                else
                {
                    try
                    {
                        result = File.ReadAllText(filename);

                        return true;
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                    }
                }
            }

            result = null;

            return false;
        }

        /// <summary>
        /// NullTextSMime depends on the Changed flags, which do not raise it themselves, so it is
        /// raised here.
        /// </summary>
        private void ClearSmimeMetadata()
        {
            SMimeSubject = null;
            SMimeThumbprint = null;
            SMimeNotAfter = null;

            RaisePropertyChanged(nameof(NullTextSMime));
        }

        public bool CanResetPrivateKey()
        {
            return SMimePrivateKeyPemSet;
        }

        public bool CanSaveCertificate()
        {
            return !HasChanges && FromServer && !string.IsNullOrEmpty(OAuthClientCertificatePem);
        }

        [Command]
        public void SendTestMail()
        {
            Parent.SendTestMail(this);
        }

        /// <summary>
        /// A test mail needs a saved server entry that is valid and has no unsaved edits.
        /// </summary>
        public bool CanSendTestMail()
        {
            return FromServer && IsValid && !HasChanges;
        }

        #endregion UI Properties

        #region Commands

        [Command]
        public void DisableSecretPlaceholder()
        {
            if (!SecretAltered)
            {
                OAuthClientSecret = null;
                SecretAltered = true;
            }
        }

        [Command]
        public void DisablePlaceholder()
        {
            if (!PasswordAltered)
            {
                Password = null;
                PasswordAltered = true;
            }
        }

        #endregion Commands

        #region Members

        /// <summary>
        /// Snapshot fields written by SaveState and read by CompareState.
        /// </summary>
        private string m_lastUrl;
        private int? m_lastPort;
        private bool m_lastUseSsl;

        private string m_lastUserName;
        private string m_lastPassword;
        private bool m_lastPasswordAltered;

        private string m_lastSenderDisplayName;
        private string m_lastSenderAddress;

        private string _ouathClientId;
        private string _ouathClientSecret;
        private bool _lastOuathClientSecretAltered;
        private string _ouathTenantId;
        private AuthType _authType;

        #endregion Members

        #region Overrides
        /// <summary>
        /// Requires a URL and sender address. Both Office 365 modes also need tenant and client id,
        /// and secret mode needs a secret. The certificate PEM is not checked here.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Url))
                {
                    return false;
                }

                if (String.IsNullOrWhiteSpace(SenderAddress))
                {
                    return false;
                }

                if (AuthType != AuthType.Basic)
                {
                    if (string.IsNullOrEmpty(OAuthTenantId))
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(OAuthClientId))
                    {
                        return false;
                    }
                }

                if (AuthType == AuthType.Office365ClientSecret && string.IsNullOrEmpty(OAuthClientSecret))
                {
                    return false;
                }
                return base.IsValid;
            }
        }

        #endregion Overrides
    }
}
