/*
 * Holds the JSON "ready" flag, mapped to IsReady by System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect
{
    public class DatevPutFinalizer
    {
        [JsonPropertyName("ready")]
        public bool IsReady { get; set; }
    }
}
