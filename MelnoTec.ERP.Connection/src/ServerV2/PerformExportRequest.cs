/*
 * Bundles export options: an application id under "appId", three boolean flags and a root
 * directory string.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class PerformExportRequest
    {
        [JsonPropertyName("appId")]
        public int AppId { get; set; }

        /// <summary>
        /// Each flag defaults to false, so a request with none of them set sends all three as
        /// false.
        /// </summary>
        [JsonPropertyName("withData")]
        public bool WithData { get; set; }

        [JsonPropertyName("lockPackage")]
        public bool LockPackage { get; set; }

        [JsonPropertyName("lockServer")]
        public bool LockServer { get; set; }

        [JsonPropertyName("rootDir")]
        public string RootDir { get; set; }
    }
}
