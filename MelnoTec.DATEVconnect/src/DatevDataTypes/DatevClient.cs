using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect.DatevDataTypes
{
    /// <summary>
    /// One client (Mandant) the signed-in user may reach, as listed by the clients request.
    /// </summary>
    public class DatevClient
    {
        /// <summary>
        /// Server-side identifier, used in every later address of this client.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }

        /// <summary>
        /// Mandantennummer
        /// </summary>
        [JsonPropertyName("client_number")]
        public int ClientNumber { get; set; }

        /// <summary>
        /// Beraternummer
        /// </summary>
        [JsonPropertyName("consultant_number")]
        public int ConsultantNumber { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
