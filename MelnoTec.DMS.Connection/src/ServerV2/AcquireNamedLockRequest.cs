/*
 * Request body that names a single lock by string; the name is the whole payload.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class AcquireNamedLockRequest
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
