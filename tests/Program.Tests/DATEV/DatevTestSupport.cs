using IdentityModel.OidcClient.Browser;
using MelnoTec.DATEVconnect;
using MelnoTec.DATEVconnect.TypeWrapper;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Type = MelnoTec.DATEVconnect.TypeWrapper.Type;

namespace Program.Tests.DATEV
{
    /// <summary>
    /// The DATEV stand-in on a free port of 127.0.0.1, with one client (1001/1, fiscal year 2024,
    /// account length 4), and 015's addresses pointed at it.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        public DatevServer.DatevServer Server { get; }

        public StandInFixture()
        {
            // Port 0 makes the system pick a free port. The number is read before the listener
            // stops, and the server then binds that same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var options = new DatevServer.DatevServerOptions { Port = port };
            options.Clients.Add(new DatevServer.Client
            {
                ClientNumber = 1,
                ConsultantNumber = 1001,
                Name = "Musterfirma GmbH",
                LedgerFolderNames = { "Rechnungseingang", "Rechnungsausgang" },
                BasicAccountingInformation =
                {
                    new DatevServer.FiscalYear
                    {
                        // The fiscal year runs from 2024-01-01 00:00:00 to 2024-12-31 23:59:59,
                        // both in UTC.
                        FiscalYearStart = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                        FiscalYearEnd = new DateTime(2024, 12, 31, 23, 59, 59, DateTimeKind.Utc),
                        AccountLength = 4,
                        DatevChartOfAccounts = 3,
                        Ledgers = { ["is_accounts_payable_ledger_available"] = true, ["is_accounts_receivable_ledger_available"] = true }
                    }
                }
            });
            Server = new DatevServer.DatevServer(options);
            Server.Start();

            // These are static settings, so every later DatevApis call in the process goes to this
            // server. Dispose does not reset them.
            DatevApis.AuthoritySandbox = Server.BaseAddress + "/openidsandbox";
            DatevApis.AuthorityProductive = Server.BaseAddress + "/openid";
            DatevApis.BaseUriSandbox = Server.BaseAddress + "/platform-sandbox/";
            DatevApis.BaseUriProductive = Server.BaseAddress + "/platform/";
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// All tests in the "DATEV" collection share one fixture instance, and xUnit does not run them
    /// in parallel with each other.
    /// </summary>
    [CollectionDefinition("DATEV")]
    public class DatevCollection : ICollectionFixture<StandInFixture>
    {
    }

    /// <summary>
    /// Does the browser's part of the sign-in: opens the start address and hands back the
    /// redirect the server answers with.
    /// </summary>
    public class FollowRedirectBrowser : IBrowser
    {
        public List<string> Visited { get; } = new List<string>();

        /// <summary>
        /// Auto-redirect is off so that the first response's Location can be read instead of
        /// followed. That address goes back to OidcClient as the sign-in result.
        /// </summary>
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            Visited.Add(options.StartUrl);
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            using (var response = await http.GetAsync(options.StartUrl, cancellationToken))
            {
                string location = response.Headers.Location?.ToString();
                // An answer with no Location, or one outside EndUrl, counts as a failure. The
                // status code travels in Error as text, e.g. "400".
                if (location == null || !location.StartsWith(options.EndUrl))
                    return new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = ((int)response.StatusCode).ToString() };
                return new BrowserResult { ResultType = BrowserResultType.Success, Response = location };
            }
        }
    }

    /// <summary>
    /// Tokens live only in fields, and Protect/Unprotect return the data unchanged.
    /// </summary>
    public class MemoryTokenSafe : ITokenSafe
    {
        private string m_accessToken;
        private string m_refreshToken;
        private DateTime? m_accessExpiration;
        private DateTime? m_refreshExpiration;
        private DateTime? m_authentificationDate;

        /// <summary>
        /// This counts only SetToken, SetExpirationDates and DeleteTokens. SetAuthentificationDate
        /// is not counted, and DeleteTokens keeps that date.
        /// </summary>
        public int Changes { get; private set; }
        public string Name { get; set; }
        public event EventHandler TokenChange;

        public byte[] Protect(byte[] data) => data;
        public byte[] Unprotect(byte[] data) => data;

        /// <summary>
        /// isRefresh is ignored, so a first sign-in and a refresh each count as one change.
        /// </summary>
        public void SetToken(string accessTokenName, string refreshTokenName, DateTime expirationAT, DateTime? expirationRT, bool isRefresh)
        {
            m_accessToken = accessTokenName;
            m_refreshToken = refreshTokenName;
            SetExpirationDates(expirationAT, expirationRT);
        }

        public void SetExpirationDates(DateTime expirationAT, DateTime? expirationRT)
        {
            m_accessExpiration = expirationAT;
            m_refreshExpiration = expirationRT;
            Changed();
        }

        public DateTime? GetRefreshExpiration() => m_refreshExpiration;
        public DateTime? GetAuthentificationDate() => m_authentificationDate;
        public DateTime? GetAccessExpiration() => m_accessExpiration;
        public void SetAuthentificationDate(DateTime? authTime) => m_authentificationDate = authTime;
        public string GetAccessToken() => m_accessToken;
        public string GetRefreshToken() => m_refreshToken;

        public void DeleteTokens()
        {
            m_accessToken = m_refreshToken = null;
            m_accessExpiration = m_refreshExpiration = null;
            Changed();
        }

        private void Changed()
        {
            Changes++;
            TokenChange?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RecordingMessageHandler : IMessageHandler
    {
        public bool IsFinished { get; set; }
        public List<string> Messages { get; } = new List<string>();
        public List<ProtocolEntryWrapper> Entries { get; } = new List<ProtocolEntryWrapper>();

        public void SetMessage(string s, Type type = Type.Information) => Messages.Add(s);
        public void SetProgress(double progress, int currentExport, int totalExports) { }
        public void AddProtocolEntries(params ProtocolEntryWrapper[] entries) => Entries.AddRange(entries);
        public void ShowMessage(string message) => Messages.Add(message);
    }

    /// <summary>
    /// The German keys are the texts; only the placeholders are filled.
    /// </summary>
    public class GermanTexts : ITranslationHelper
    {
        /// <summary>
        /// With no arguments the key is returned unformatted, so a key with braces does not throw.
        /// With arguments, _("Konto {0}", 4711) gives "Konto 4711".
        /// </summary>
        public string _(string key, params object[] args) => args.Length == 0 ? key : String.Format(key, args);
    }
}
