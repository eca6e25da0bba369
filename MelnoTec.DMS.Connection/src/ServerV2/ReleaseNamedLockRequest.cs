/*
 * Request body naming the lock to release, with the same single field as the named-lock acquire
 * body.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ReleaseNamedLockRequest
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
