/*
 * JSON payload naming an external action by application id, application name and action id. Both
 * action link models serialise it as UTF-8 into their LinkData.
 */
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.ClientPlugin.BAF.ExternalActions
{
    public class ActionData
    {
        public ActionData()
        {
        }

        [JsonPropertyName("applicationId")]
        public string ApplicationId { get; set; }
        [JsonPropertyName("applicationName")]
        public string ApplicationName { get; set; }
        [JsonPropertyName("actionId")]
        public string ActionId { get; set; }
    }
}
