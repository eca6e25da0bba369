/*
 * Receives MgmtCounter entries under the key "counter", the same key GetMgmtElementsResult uses
 * for counters.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetApplicationCounterResult
    {
        [JsonPropertyName("counter")]
        public MgmtCounter[] Counter { get; set; }
    }
}
