using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect.DatevDataTypes
{
    /// <summary>
    /// Details of one client, with the fiscal years the upload is checked against.
    /// </summary>
    public class DatevClientData
    {
        /// <summary>
        /// One entry per fiscal year known to DATEV Unternehmen online.
        /// </summary>
        [JsonPropertyName("basic_accounting_information")]
        public BasicAccountingInformation[] BasicAccountingInformation { get; set; }
    }
}
