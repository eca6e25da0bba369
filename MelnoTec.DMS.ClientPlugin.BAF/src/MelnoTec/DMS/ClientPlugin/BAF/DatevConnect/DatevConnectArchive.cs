using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.ClientPlugin.BAF.DatevConnect
{
    /// <summary>
    /// JSON model for an accounting-archive transfer; the property names must match the service's
    /// JSON exactly.
    /// </summary>
    public class DatevConnectArchive
    {
        /// <summary>
        /// Liefert oder setzt die ID
        /// </summary>
        [JsonPropertyName("Id")]
        public string Id { get; set; }
        /// <summary>
        /// Liefert oder setzt die Client-ID
        /// </summary>
        [JsonPropertyName("clientId")]
        public int ClientId { get; set; }
        /// <summary>
        /// Liefert oder setzt die Consultant-ID
        /// </summary>
        [JsonPropertyName("consultantId")]
        public int ConsultantId { get; set; }
        /// <summary>
        /// Liefert oder setzt die Belegperiode
        /// </summary>
        [JsonPropertyName("bookingPeriod")]
        public string BookingPeriod { get; set; }
        /// <summary>
        /// Liefert oder setzt die Sachkontenlänge
        /// </summary>
        [JsonPropertyName("ledgerAccountLength")]
        public int LedgerAccountLength { get; set; }
        /// <summary>
        /// Liefert oder setzt den Ordner
        /// </summary>
        [JsonPropertyName("folder")]
        public string Folder { get; set; }
        /// <summary>
        /// Liefert oder setzt einen boolschen Wert falls es sich um eine zu erkennende Eingangsrechnung handelt
        /// </summary>
        [JsonPropertyName("isIncomingInvoice")]
        public bool IsIncomingInvoice { get; set; }
        /// <summary>
        /// Liefert oder setzt die Datei-ID
        /// </summary>
        [JsonPropertyName("fileId")]
        public string FileId { get; set; }
        /// <summary>
        /// Liefert oder setzt die Extension Data
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, object> ExtensionData { get; set; }
    }

}
