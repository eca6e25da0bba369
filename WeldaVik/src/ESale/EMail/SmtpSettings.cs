namespace ESale.EMail
{
    /// <summary>
    /// Setting names of a mail account that signs in with OAuth (Microsoft.Identity.Client), the
    /// sign-in flows and the scopes asked for.
    /// </summary>
    internal static class SmtpSettings
    {
        public const string KnownServer = "Server";
        public const string KnownPort = "Port";
        public const string KnownUseSSL = "UseSSL";
        public const string KnownAuthFlow = "AuthFlow";
        public const string KnownEmailUser = "EmailUser";
        public const string KnownEmailPassword = "EmailPassword";
        public const string KnownEmailClientId = "EmailClientId";
        public const string KnownEmailTenantId = "EmailTenantId";
        public const string KnownEmailClientSecret = "EmailClientSecret";
        public const string KnownEmailCertPath = "EmailCertPath";
        public const string KnownEmailCertPassword = "EmailCertPassword";
        public const string KnownDefaultScope = "DefaultScope";
        public const string KnownTokenCache = "TokenCache";

        /// <summary>
        /// The redirect address of a native (desktop) client.
        /// </summary>
        public const string RedirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";

        /// <summary>
        /// The default host: the mailbox host for IMAP and POP3, the sending host otherwise.
        /// </summary>
        public static string DefaultServer(AccountSourceFlags flags)
        {
            return (flags & (AccountSourceFlags.IMAP | AccountSourceFlags.POP3)) != 0 ? "outlook.office365.com" : "smtp.office365.com";
        }

        public static class AuthFlow
        {
            public const string ClientCredentials = "ClientCredentials";
            public const string UserAuthentication = "UserAuthentication";
            public const string DeviceCode = "DeviceCode";
            public const string IntegratedAuthentication = "IntegratedAuthentication";
            public const string CertificateCredentials = "CertificateCredentials";
        }

        public static class DefaultScopes
        {
            public const string app = "https://outlook.office365.com/.default";
            public const string mail_send = "https://outlook.office.com/Mail.Send";
            public const string user_impersonation = "https://outlook.office.com/user_impersonation";
            public const string smtp_send = "https://outlook.office.com/SMTP.Send";
            public const string offline_access = "offline_access";
            public const string imap = "https://outlook.office.com/IMAP.AccessAsUser.All";
            public const string pop = "https://outlook.office.com/POP.AccessAsUser.All";

            /// <summary>
            /// The scope a sign-in always asks for: reading the mailbox for IMAP and POP3,
            /// sending otherwise.
            /// </summary>
            public static string For(AccountSourceFlags flags)
            {
                if (flags.HasFlag(AccountSourceFlags.IMAP))
                    return imap;
                if (flags.HasFlag(AccountSourceFlags.POP3))
                    return pop;
                return mail_send;
            }
        }
    }
}
