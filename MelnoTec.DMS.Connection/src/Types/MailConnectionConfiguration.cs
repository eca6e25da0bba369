using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents the smtp configuration form the server
    /// </summary>
    public class MailConnectionConfiguration
    {
        /// <summary>
        /// The configuration and credentials of the smtp server
        /// </summary>
        public SmtpConnectionConfiguration[] SmtpConnectionConfigurations { get; set; }

        /// <summary>
        /// The configuration attributes <see cref="ConfigurationAttributes.dmscaws,ConfigurationAttributes.policyCodeIndex,ConfigurationAttributes.w2hTemplateBody,ConfigurationAttributes.w2hTemplateSubject,ConfigurationAttributes.w2hTemplateTo"/>
        /// </summary>
        public Dictionary<string, string> AdditionalData { get; set; }
    }

    /// <summary>
    /// Represents the credential configuration for a smtp server
    /// </summary>
    public class SmtpConnectionConfiguration
    {
        /// <summary>
        /// The display name of the configuration
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The unique name of the configuration
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Indicates whether the server could override the configuration
        /// </summary>
        public bool IsPreset { get; set; }

        /// <summary>
        /// Contains the serverconfiguration
        /// </summary>
        public SmtpServerConfiguration Server { get; set; }

        /// <summary>
        /// Contains the credentials for basic authentication
        /// </summary>
        public SmtpUserConfiguration User { get; set; }

        /// <summary>
        /// Contains the credentials for oauth2 authentication
        /// </summary>
        public SmtpOAuthConfiguration OAuth { get; set; }

        /// <summary>
        /// Contains the smime information
        /// </summary>
        public SMIMECertificate SMime { get; set; }
    }

    /// <summary>
    /// Represents the basic server configuration for the smtp server
    /// </summary>
    public class SmtpServerConfiguration
    {
        /// <summary>
        /// Url of the smtp server
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Port of the smtp server
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Indicates whether the clients should use ssl
        /// </summary>
        public bool UseSsl { get; set; }
    }

    /// <summary>
    /// Represents the basic login credentials for the smtp server
    /// </summary>
    public class SmtpUserConfiguration
    {
        /// <summary>
        /// Username
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Indicates whether the password is set
        /// </summary>
        public bool PasswordSet { get; set; }
        /// <summary>
        /// Senderadress used for this configuration
        /// </summary>
        public string SenderAddress { get; set; }
        /// <summary>
        /// Displayname of the senderadress
        /// </summary>
        public string SenderDisplayName { get; set; }
    }

    /// <summary>
    /// Represents the credentials for the oauth sign
    /// </summary>
    public class SmtpOAuthConfiguration
    {
        /// <summary>
        /// Reqired if the server has not given credentials
        /// </summary>
        public SmtpOAuthClientCredentialsConfiguration ClientCredentials { get; set; }
        /// <summary>
        /// Senderadress used for this configuration
        /// </summary>
        public string SenderAddress { get; set; }
        /// <summary>
        /// Displayname of the senderadress
        /// </summary>
        public string SenderDisplayName { get; set; }
    }

    /// <summary>
    /// Represents the certificate for smime sign
    /// </summary>
    public class SMIMECertificate
    {
        /// <summary>
        /// PEM Encoded certificate (used for smime)
        /// </summary>
        public string CertPem { get; set; }
        /// <summary>
        /// PemEncodec private key (used for smime)
        /// </summary>
        public string PrivateKeyPem { get; set; }
        /// <summary>
        /// Indicates whether the certificate has a valid private key
        /// </summary>
        public bool PrivateKeyPemSet { get; set; }
        /// <summary>
        /// Indicates whether the certificate has a valid certificte key
        /// </summary>
        public bool CertKeyPemSet { get; set; }
        /// <summary>
        /// Certificates thumbprint
        /// </summary>
        public string Thumbprint { get; set; }
        /// <summary>
        /// Certificates subject
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// Expirationdate of the certificate
        /// </summary>
        public DateTime? NotAfter { get; set; }
    }

    /// <summary>
    /// Represents the client credentials for the oauth sign
    /// </summary>
    public class SmtpOAuthClientCredentialsConfiguration
    {
        /// <summary>
        /// Tenant of the application
        /// </summary>
        public string TenantId { get; set; }
        /// <summary>
        /// Client id of the application
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// Client secret of the application
        /// </summary>
        public string ClientSecret { get; set; }
        /// <summary>
        /// Indicates whether the server holds a client secret
        /// </summary>
        public bool ClientSecretSet { get; set; }
        /// <summary>
        /// PEM encoded certificate of the application
        /// </summary>
        public string CertificatePem { get; set; }
    }
}
