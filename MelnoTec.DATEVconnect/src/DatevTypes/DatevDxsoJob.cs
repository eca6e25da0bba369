/*
 * Carries a job's Id together with its account length, chart-of-accounts number and the ledger
 * folder and cash ledger name arrays, mapped to JSON through the snake_case names in its
 * attributes.
 */
using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect.DatevTypes
{
    public class DatevDxsoJob
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("account_length")]
        public int AccountLength { get; set; }

        [JsonPropertyName("cash_ledger_names")]
        public string[] CashLedgerNames { get; set; }

        [JsonPropertyName("ledger_folder_names")]
        public string[] LedgerFolderNames { get; set; }

        [JsonPropertyName("datev_chart_of_accounts")]
        public int DatevChartOfAccounts { get; set; }
    }
}
