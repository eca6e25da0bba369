using System.Text.Json.Serialization;
using System;

namespace MelnoTec.DATEVconnect.DatevDataTypes
{
    /// <summary>
    /// Fiscal year settings of the target client, used to check that the upload fits.
    /// </summary>
    public class BasicAccountingInformation
    {
        /// <summary>
        /// Beginn des Geschäftsjahrs als ISO 8601 UTC-Zeit
        /// Beispiel: 2022-01-01T00:00:00.0000000Z
        /// </summary>
        [JsonPropertyName("fiscal_year_start")]
        public DateTime FiscalYearStart { get; set; }

        /// <summary>
        /// Ende des Geschäftsjahrs als ISO 8601 UTC-Zeit
        /// Beispiel: 2022-12-31T23:59:59.9999999Z
        /// </summary>
        [JsonPropertyName("fiscal_year_end")]
        public DateTime FiscalYearEnd { get; set; }

        /// <summary>
        /// Ganzzahlige Kontenlänge aus DATEV Unternehmen online
        /// </summary>
        [JsonPropertyName("account_length")]
        public int AccountLength { get; set; }

        /// <summary>
        /// Ganzzahlige Kontenrahmen-Nummer aus DATEV Unternehmen online
        /// </summary>
        [JsonPropertyName("datev_chart_of_accounts")]
        public int DatevChartOfAccounts { get; set; }

        /// <summary>
        /// Gibt an welche Zielbuchhaltungen aus DATEV Unternehmen online für diese Datenübertragung verwendet werden können
        /// </summary>
        [JsonPropertyName("ledgers")]
        public Ledgers Ledgers { get; set; }
    }
}
