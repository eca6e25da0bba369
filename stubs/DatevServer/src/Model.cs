// Stand-in for the DATEV services (login and accounting dxso-jobs API) that 015 MelnoTec.DATEVconnect
// talks to: the data the stand-in keeps. Written from 015's callers, not from DATEV's service.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DatevServer
{
    /// <summary>
    /// Settings of a stand-in run.
    /// </summary>
    public class DatevServerOptions
    {
        /// <summary>
        /// Port on 127.0.0.1 the stand-in listens on.
        /// </summary>
        public int Port { get; set; } = 58455;

        /// <summary>
        /// The one app allowed to sign in; the defaults are the ones 015 ships with.
        /// </summary>
        public string ClientId { get; set; } = "YOUR_CLIENT_ID";
        public string ClientSecret { get; set; } = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// The user every sign-in is made for: the stand-in shows no login page.
        /// </summary>
        public string UserSub { get; set; } = "1001-1";
        public string UserGivenName { get; set; } = "Erika";
        public string UserFamilyName { get; set; } = "Mustermann";

        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromMinutes(15);

        /// <summary>
        /// The clients (Mandanten) the user may reach.
        /// </summary>
        public List<Client> Clients { get; set; } = new List<Client>();
    }

    public class Client
    {
        /// <summary>
        /// Empty means "consultant number-client number".
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("client_number")]
        public int ClientNumber { get; set; }

        [JsonPropertyName("consultant_number")]
        public int ConsultantNumber { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("basic_accounting_information")]
        public List<FiscalYear> BasicAccountingInformation { get; set; } = new List<FiscalYear>();

        /// <summary>
        /// Folders a job may file the documents into.
        /// </summary>
        [JsonPropertyName("ledger_folder_names")]
        public List<string> LedgerFolderNames { get; set; } = new List<string>();

        [JsonPropertyName("cash_ledger_names")]
        public List<string> CashLedgerNames { get; set; } = new List<string>();
    }

    public class FiscalYear
    {
        [JsonPropertyName("fiscal_year_start")]
        public DateTime FiscalYearStart { get; set; }

        [JsonPropertyName("fiscal_year_end")]
        public DateTime FiscalYearEnd { get; set; }

        [JsonPropertyName("account_length")]
        public int AccountLength { get; set; }

        [JsonPropertyName("datev_chart_of_accounts")]
        public int DatevChartOfAccounts { get; set; }

        [JsonPropertyName("ledgers")]
        public Dictionary<string, bool> Ledgers { get; set; } = new Dictionary<string, bool>();
    }

    /// <summary>
    /// An upload job with the files sent to it; Status and Protocol are filled when it is
    /// finalized.
    /// </summary>
    public class Job
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("import_type")]
        public string ImportType { get; set; }

        [JsonPropertyName("accounting_month")]
        public string AccountingMonth { get; set; }

        /// <summary>
        /// 0 open, 1 in progress, 2 processed, 3 not processed, 4 partly processed.
        /// </summary>
        [JsonPropertyName("status")]
        public int Status { get; set; }

        [JsonPropertyName("account_length")]
        public int AccountLength { get; set; }

        [JsonPropertyName("datev_chart_of_accounts")]
        public int DatevChartOfAccounts { get; set; }

        [JsonPropertyName("ledger_folder_names")]
        public List<string> LedgerFolderNames { get; set; }

        [JsonPropertyName("cash_ledger_names")]
        public List<string> CashLedgerNames { get; set; }

        [JsonIgnore]
        public Client Client { get; set; }

        [JsonIgnore]
        public List<UploadedFile> Files { get; } = new List<UploadedFile>();

        [JsonIgnore]
        public List<ProtocolEntry> Protocol { get; } = new List<ProtocolEntry>();
    }

    public class UploadedFile
    {
        public string Name { get; set; }
        public byte[] Content { get; set; }
    }

    public class ProtocolEntry
    {
        [JsonPropertyName("time")]
        public DateTime Time { get; set; }

        /// <summary>
        /// "information", "warning" or "error".
        /// </summary>
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("text")]
        public string Text { get; set; }

        [JsonPropertyName("context")]
        public string Context { get; set; }

        [JsonPropertyName("file_name")]
        public string FileName { get; set; }
    }
}
