/*
 * Gets an OAuth2 access token through the Microsoft identity library (MSAL), then connects a
 * MailKit mail transport and signs in with that token. Initialize must run first: it reads the
 * host, SSL, port and one of five authentication flows from the configuration, checks the
 * credentials that flow needs, and stores them in fields. OnMessageService reads those fields. It
 * builds a confidential client for the certificate flow and a public client for the others, and
 * links MSAL's token cache to a configuration setting through ReadFromMsalCache and
 * WriteToMsalCache. It then assembles scopes, acquires a token, connects, and authenticates. A
 * failure at any stage is logged and rethrown as a new exception with a localized message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using MailKit.Net.Smtp;
using MailKit;
using Microsoft.Identity.Client;
using MailKit.Security;
using static MelnoTec.Common.Logging;
using MelnoTec.Common;
using System.Security.Cryptography.X509Certificates;
using ESale.EMail;

/// <summary>
/// Instances start empty through the parameterless constructor, so every field stays null or zero
/// until Initialize or the setters fill it.
/// </summary>
internal sealed class MailAuthConnector : MailProtocolBase
{
    private string host;
    private IConfig config;
    private AccountSourceFlags flags;
    /// <summary>
    /// Name of the chosen authentication flow. Initialize accepts only the five values in its
    /// validFlows list, and OnMessageService branches on this value at several points.
    /// </summary>
    private string flow;

    // mail
    private string emailUser;
    private string emailPassword;
    private string emailClientId;
    private string emailClientSecret;
    private string emailCertPath;
    private string emailCertPassword;

    // our values
    private int port;
    private bool useSsl;
    private string tenantId;

    public MailAuthConnector()
    {
    }

    /// <summary>
    /// Returns the configured server host, not a protocol label; OnMessageService passes this value
    /// to Connect as the host name.
    /// </summary>
    public override string ProtocolName()
    {
        return host;
    }

    public int GetPort()
    {
        return port;
    }

    public void SetPort(int value)
    {
        port = value;
    }

    public bool GetUseSsl()
    {
        return useSsl;
    }

    public void SetUseSsl(bool value)
    {
        useSsl = value;
    }

    public string GetUserName()
    {
        return emailUser;
    }

    public void SetUserName(string value)
    {
        emailUser = value;
    }

    public string GetPassword()
    {
        return emailPassword;
    }

    public void SetPassword(string value)
    {
        emailPassword = value;
    }

    /// <summary>
    /// Reads settings in a fixed order: host, SSL, port, flow, then the credentials of that flow.
    /// The first missing required value throws, and any settings after it are not read.
    /// </summary>
    public override void Initialize(IConfig config, AccountSourceFlags flags)
    {
        this.config = config;
        this.flags = flags;

        // If the host setting is not set, the Office 365 host of the account's protocol is the
        // default.
        this.host = config.GetStringSettingNonEmpty(SmtpSettings.KnownServer, SmtpSettings.DefaultServer(flags));
        // The lookup already falls back to the default for the account flags, so this only throws
        // when that default is empty too.
        if (string.IsNullOrEmpty(this.host))
        {
            throw new Exception(tr._("Es wurde kein Name oder IP-Adresse des Servers für den E-Mailversand in den Einstellungen hinterlegt!"));
        }
        // SSL is on unless the setting says otherwise. It is read before the port because the port
        // default depends on it.
        this.useSsl = IConfigExt.GetBoolSetting(config, SmtpSettings.KnownUseSSL, true);
        // With no port configured, the default comes from the account flags combined with the SSL
        // choice just read.
        this.port = config.GetIntSetting(SmtpSettings.KnownPort, GetPort(this.flags, this.useSsl));

        var validFlows = new string[] { SmtpSettings.AuthFlow.ClientCredentials, SmtpSettings.AuthFlow.UserAuthentication, SmtpSettings.AuthFlow.DeviceCode, SmtpSettings.AuthFlow.IntegratedAuthentication, SmtpSettings.AuthFlow.CertificateCredentials };
        // Without a configured flow, ClientCredentials is used; any other string that is not in
        // validFlows is rejected below.
        this.flow = IConfigExt.GetStringSetting(config, SmtpSettings.KnownAuthFlow, SmtpSettings.AuthFlow.ClientCredentials);
        if (!validFlows.Contains(this.flow))
        {
            throw new Exception(tr._("Der konfigurierte Anmeldungsablauf '{0}' wird nicht unterstützt!", this.flow));
        }

        // The username/password flow needs both values from the configuration; an empty user or
        // password throws.
        if (this.flow == SmtpSettings.AuthFlow.UserAuthentication)
        {
            this.emailUser = IConfigExt.GetStringSetting(config, SmtpSettings.KnownEmailUser, string.Empty);
            if (string.IsNullOrEmpty(this.emailUser))
            {
                throw new Exception(tr._("Es wurde kein E-Mail-Benutzer in den Einstellungen hinterlegt!"));
            }
            this.emailPassword = IConfigExt.GetStringSetting(config, SmtpSettings.KnownEmailPassword, string.Empty);
            if (string.IsNullOrEmpty(this.emailPassword))
            {
                throw new Exception(tr._("Es wurde kein Passwort für den E-Mail-Benutzer in den Einstellungen hinterlegt!"));
            }
            if (!string.IsNullOrEmpty(this.emailPassword))
            {
                ProviderRegistry.EnsureDefaultSetting(config, SmtpSettings.KnownEmailPassword);
            }
            // The client id and tenant fall back to the literal defaults shown when their settings
            // are empty, so this flow never fails on them.
            this.emailClientId = IConfigExt.GetStringSettingNonEmpty(config, SmtpSettings.KnownEmailClientId, "00000000-0000-0000-0000-000000000000");
            this.tenantId = IConfigExt.GetStringSettingNonEmpty(config, SmtpSettings.KnownEmailTenantId, "common");
        }
        else if (this.flow == SmtpSettings.AuthFlow.CertificateCredentials)
        {
            // The certificate flow has no defaults: it needs a client id, a secret or certificate
            // path, a user and a tenant, and the first empty one throws.
            this.emailClientId = config.GetStringSetting(SmtpSettings.KnownEmailClientId);
            if (string.IsNullOrEmpty(this.emailClientId))
            {
                throw new Exception(tr._("Es wurde kein E-Mail ClientId in den Einstellungen hinterlegt (Zertifikats-Authentifizierung)!"));
            }
            this.emailClientSecret = config.GetStringSetting(SmtpSettings.KnownEmailClientSecret);
            this.emailCertPath = config.GetStringSetting(SmtpSettings.KnownEmailCertPath);
            this.emailCertPassword = config.GetStringSetting(SmtpSettings.KnownEmailCertPassword);
            if (string.IsNullOrEmpty(this.emailClientSecret) && string.IsNullOrEmpty(this.emailCertPath))
            {
                throw new Exception(tr._("Es wurde kein Benutzer oder Zertifikat für den E-Mail-Versand in den Einstellungen hinterlegt (Zertifikats-Authentifizierung)!"));
            }
            this.emailUser = IConfigExt.GetStringSetting(config, SmtpSettings.KnownEmailUser, string.Empty);
            if (string.IsNullOrEmpty(this.emailUser))
            {
                throw new Exception(tr._("Es wurde keine E-Mail ClientId in den Einstellungen hinterlegt!"));
            }
            ProviderRegistry.EnsureDefaultSetting(config, SmtpSettings.KnownEmailClientSecret);
            ProviderRegistry.EnsureDefaultSetting(config, SmtpSettings.KnownEmailCertPassword);
            this.tenantId = config.GetStringSetting(SmtpSettings.KnownEmailTenantId);
            if (string.IsNullOrEmpty(this.tenantId))
            {
                throw new Exception(tr._("Es wurde kein E-Mail Tentant-ID Versand in den Einstellungen hinterlegt!"));
            }
        }
        else
        {
            // ClientCredentials, DeviceCode and IntegratedAuthentication read only the client id
            // and tenant, with the same defaults as above; no user or password is loaded.
            this.emailClientId = IConfigExt.GetStringSettingNonEmpty(config, SmtpSettings.KnownEmailClientId, "00000000-0000-0000-0000-000000000000");
            this.tenantId = IConfigExt.GetStringSettingNonEmpty(config, SmtpSettings.KnownEmailTenantId, "common");
        }
    }

    /// <summary>
    /// Every MSAL call blocks on .Result, so this method returns only after a token has been
    /// obtained and the transport is connected and authenticated.
    /// </summary>
    public override void OnMessageService(MailService transport)
    {
        AuthenticationResult result = null;
        IClientApplicationBase flowApp;

        // certificate based auth needs a ConfidientClientApp
        if (this.flow == SmtpSettings.AuthFlow.CertificateCredentials)
        {
            var options = new ConfidentialClientApplicationOptions
            {
                ClientId = emailClientId,
                TenantId = tenantId,
                RedirectUri = SmtpSettings.RedirectUri
            };
            var appBuilder = ConfidentialClientApplicationBuilder.CreateWithApplicationOptions(options);
            // When both a secret and a certificate path are configured, the secret wins; the
            // certificate file is opened with its password only when the secret is empty.
            if (!string.IsNullOrEmpty(this.emailClientSecret))
            {
                appBuilder.WithClientSecret(this.emailClientSecret);
            }
            else
            {
                var cert = new X509Certificate2(this.emailCertPath, this.emailCertPassword);
                appBuilder.WithCertificate(cert);
            }
            flowApp = appBuilder.Build();

            flowApp.UserTokenCache.SetBeforeAccess(ReadFromMsalCache);
            flowApp.UserTokenCache.SetAfterAccess(WriteToMsalCache);
        }
        else
        {
            var options = new PublicClientApplicationOptions
            {
                ClientId = emailClientId,
                TenantId = tenantId,
                RedirectUri = SmtpSettings.RedirectUri,
            };

            IPublicClientApplication publicClientApplication = PublicClientApplicationBuilder.CreateWithApplicationOptions(options).Build();
            flowApp = publicClientApplication;
        }

        // Before each cache access, MSAL loads the stored cache from the configuration; after each
        // access, it writes it back. This lets tokens survive between runs.
        flowApp.UserTokenCache.SetBeforeAccess(ReadFromMsalCache);
        flowApp.UserTokenCache.SetAfterAccess(WriteToMsalCache);

        // Scopes are split on spaces, semicolons and commas, and empty entries are dropped. For a
        // public-client flow, "a; b,c" yields the protocol scope followed by "a", "b" and "c".
        var scopes = new List<string>();
        if (this.flow == SmtpSettings.AuthFlow.CertificateCredentials)
        {
            var appScope = config.GetStringSetting(SmtpSettings.KnownDefaultScope);
            if (!string.IsNullOrEmpty(appScope))
            {
                // For the certificate flow, configured scopes replace the application default
                // entirely instead of being added to it.
                scopes.AddRange(appScope.Split(new char[] { ' ', ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                scopes.Add(SmtpSettings.DefaultScopes.app);
            }
        }
        else
        {
            // The protocol's scope (mailbox access for IMAP/POP3) is always first for the
            // public-client flows. Configured scopes are added to it rather than replacing it.
            scopes.Add(SmtpSettings.DefaultScopes.For(flags));
            var appScope = config.GetStringSetting(SmtpSettings.KnownDefaultScope);
            if (!string.IsNullOrEmpty(appScope))
            {
                scopes.AddRange(appScope.Split(new char[] { ' ', ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                // These flag-driven scopes are used only when no scopes are configured, and both
                // can be added together.
                if (flags.HasFlag(AccountSourceFlags.SetScopeUserImpersonation))
                {
                    scopes.Add(SmtpSettings.DefaultScopes.user_impersonation);
                }
                if (flags.HasFlag(AccountSourceFlags.SetScopeDefault))
                {
                    scopes.Add(SmtpSettings.DefaultScopes.smtp_send);
                }
            }
        }
        try
        {
            // UserAuthentication, IntegratedAuthentication and CertificateCredentials each make
            // one direct token request. The remaining two flows try the cache first.
            if (this.flow == SmtpSettings.AuthFlow.UserAuthentication)
            {
                result = ((IPublicClientApplication)flowApp).AcquireTokenByUsernamePassword(scopes, emailUser, emailPassword)
                    .ExecuteAsync()
                    .Result;
            }
            else if (this.flow == SmtpSettings.AuthFlow.IntegratedAuthentication)
            {
                result = ((IPublicClientApplication)flowApp).AcquireTokenByIntegratedWindowsAuth(scopes)
                    .ExecuteAsync()
                    .Result;
            }
            else if (this.flow == SmtpSettings.AuthFlow.CertificateCredentials)
            {
                result = ((IConfidentialClientApplication)flowApp).AcquireTokenForClient(scopes)
                    .ExecuteAsync()
                    .Result;
            }
            else
            {
                // offline_access is requested only for ClientCredentials and DeviceCode, so a
                // refresh token can be stored and later silent calls can succeed.
                scopes.Add(SmtpSettings.DefaultScopes.offline_access);
                // Only the first cached account is tried. If MSAL says user interaction is
                // required, the stored cache is cleared and result stays null, which leads on to
                // the interactive login.
                var accounts = flowApp.GetAccountsAsync().Result;
                var firstAccount = accounts.FirstOrDefault();
                if (firstAccount != null)
                {
                    try
                    {
                        result = flowApp.AcquireTokenSilent(scopes, firstAccount)
                            .ExecuteAsync()
                            .Result;
                    }
                    catch (MsalUiRequiredException ex)
                    {
                        Logging.WriteException(ex);
                        // Clearing the setting means the next ReadFromMsalCache call finds nothing
                        // to load.
                        this.config.SaveStringSetting(SmtpSettings.KnownTokenCache, null);
                    }
                }
                if (result == null)
                {
                    // This check covers both interactive branches below, so a process without a
                    // user session fails before any prompt is shown.
                    if (!System.Environment.UserInteractive)
                    {
                        throw new Exception(tr._("Die aktuelle Anmeldemethode 'Device Code' erfordert eine interaktive Konsolenanwendung! Diese muss manuell gestartet werden."));
                    }

                    // In this class, the ClientCredentials setting selects an interactive
                    // public-client login, not an application-only grant.
                    if (this.flow == SmtpSettings.AuthFlow.ClientCredentials)
                    {
                        result = ((IPublicClientApplication)flowApp).AcquireTokenInteractive(scopes)
                            .ExecuteAsync()
                            .Result;
                    }
                    else if (this.flow == SmtpSettings.AuthFlow.DeviceCode)
                    {
                        // The cancellation source and the stop flag are shared between the
                        // device-code request and the key-monitor task started inside its
                        // callback.
                        CancellationTokenSource cancelAuthSource = new CancellationTokenSource();
                        bool stop = false;
                        try
                        {
                            // The asynchronous device-code request runs on the thread pool, and
                            // .Result blocks this thread until it completes or is cancelled.
                            result = Task.Run(async () =>
                            {
                                return await ((IPublicClientApplication)flowApp).AcquireTokenWithDeviceCode(scopes, (deviceCode) =>
                                {
                                    // Webbrowser login via Microsoft SDK kann abgebrochen werden
                                    // https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/issues/981
                                    // https://github.com/AzureAD/microsoft-authentication-library-for-dotnet/issues/981#issuecomment-1226851968

                                    Console.WriteLine();
                                    // The callback prints the verification URL and the user code.
                                    // The login then continues in a browser while MSAL polls for
                                    // completion.
                                    Console.WriteLine(tr._("Zur Anmeldung öffnen Sie jetzt {0} und geben Sie den Code {1} ein.", deviceCode.VerificationUrl, deviceCode.UserCode));
                                    Console.WriteLine(tr._("Mit ENTER wird das Login abgebrochen."));

                                    // input monitor
                                    Task.Run(() =>
                                    {
                                        // Polls the console every 10 ms. Pressing Enter cancels
                                        // the token passed to ExecuteAsync, which ends the
                                        // device-code wait.
                                        while (!stop)
                                        {
                                            if (Console.KeyAvailable)
                                            {
                                                var key = Console.ReadKey(intercept: false);
                                                if (key.Key == ConsoleKey.Enter)
                                                {
                                                    cancelAuthSource.Cancel();
                                                    break;
                                                }
                                            }
                                            Thread.Sleep(10);
                                        }
                                    });

                                    return Task.CompletedTask;
                                }).ExecuteAsync(cancelAuthSource.Token);
                            }).Result;
                        }
                        finally
                        {
                            // Runs whether the token arrived, the wait was cancelled or the
                            // request failed, so the monitor loop always gets the signal to exit.
                            stop = true;
                        }
                    }
                    else
                    {
                        throw new Exception("Nicht unterstützter Anmeldeflow!");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            // The original exception is kept as the inner exception; its message is appended after
            // the localized text.
            throw new Exception(tr._("Die Anmeldung am Exchange Server ist fehlgeschlagen!\r\n\r\n{0}", ex.Message), ex);
        }

        try
        {
            Logging.WriteInfo("Connect to {0}/{1}", ProtocolName(), GetPort(), GetUseSsl());
            // Connecting happens only after a token was obtained, so a failed login never opens a
            // connection.
            transport.Connect(ProtocolName(), GetPort(), GetUseSsl());
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            throw new Exception(tr._("Der Mail-Server '{0}' konnte nicht erreicht werden!"));
        }
        try
        {
            // The certificate flow's token belongs to the application, not an account, so the
            // configured user name is the SASL identity. The other flows use the account name
            // returned with the token.
            if (this.flow == SmtpSettings.AuthFlow.CertificateCredentials)
            {
                var oauth2 = new SaslMechanismOAuth2(GetUserName(), result.AccessToken);
                transport.Authenticate(oauth2);
            }
            else
            {
                var oauth2 = new SaslMechanismOAuth2(result.Account.Username, result.AccessToken);
                transport.Authenticate(oauth2);
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            throw new Exception(tr._("Die Authentifizierung am Mail-Server ist fehlgeschlagen!"));
        }
    }

    /// <summary>
    /// Serializes the cache in MSAL's v3 format as Base64; an empty cache is saved as null, which
    /// clears the setting.
    /// </summary>
    private void WriteToMsalCache(TokenCacheNotificationArgs ta)
    {
        byte[] cache = ta.TokenCache.SerializeMsalV3();
        string txtCache = cache.Length != 0 ? Convert.ToBase64String(cache) : null;
        // Declares the token-cache setting with the Encrypted flag before saving. A failure here
        // is only logged, and the save below still happens.
        var settings = new ConfigDefaultSetting[]
        {
            new ConfigDefaultSetting { Name = SmtpSettings.KnownTokenCache, Value = string.Empty, Flags = ConfigValueFlag.Encrypted },
        };
        try
        {
            config.SetDefaultSettings(settings);
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }
        config.SaveStringSetting(SmtpSettings.KnownTokenCache, txtCache);
    }

    /// <summary>
    /// Loads the Base64 text from the configuration. If it is missing, null is passed to
    /// DeserializeMsalV3.
    /// </summary>
    private void ReadFromMsalCache(TokenCacheNotificationArgs ta)
    {
        string txtCache = config.GetStringSetting(SmtpSettings.KnownTokenCache);
        byte[] cache = null;
        try
        {
            if (!string.IsNullOrEmpty(txtCache))
            {
                cache = Convert.FromBase64String(txtCache);
            }
        }
        catch (Exception ex)
        {
            // If the stored text is not valid Base64, it is logged and wiped, so the same bad
            // value is not read again on the next access.
            Logging.WriteException(ex);
            config.SaveStringSetting(SmtpSettings.KnownTokenCache, null);
            cache = null;
        }
        ta.TokenCache.DeserializeMsalV3(cache);
    }
}
