using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect.DatevDataTypes
{
    /// <summary>
    /// State of an upload job as the server reports it; Status is the numeric code that
    /// ProcessStatusWrapper turns into a Transferstatus.
    /// </summary>
    public class DatevProcessStatus
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("status")]
        public int Status { get; set; }
    }
}
