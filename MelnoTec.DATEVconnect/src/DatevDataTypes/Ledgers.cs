using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect.DatevDataTypes
{
    /// <summary>
    /// Flags for which target ledgers the server allows for this transfer.
    /// </summary>
    public class Ledgers
    {
        /// <summary>
        /// Gibt an ob eine Kreditorenbuchhaltung für diese Datenübertragung verwendet werden soll.
        /// </summary>
        [JsonPropertyName("is_accounts_payable_ledger_available")]
        public bool IsAccountsPayableLedgerAvailable { get; set; }

        /// <summary>
        /// Gibt an ob eine Debitorenbuchhaltung für diese Datenübertragung verwendet werden soll.
        /// </summary>
        [JsonPropertyName("is_accounts_receivable_ledger_available")]
        public bool IsAccountsReceivableLedgerAvailable { get; set; }

        /// <summary>
        /// Gibt an ob eine Kassenbuchhaltung für diese Datenübertragung verwendet werden soll.
        /// </summary>
        [JsonPropertyName("is_cash_ledger_available")]
        public bool IsCashLedgerAvailable { get; set; }
    }
}
