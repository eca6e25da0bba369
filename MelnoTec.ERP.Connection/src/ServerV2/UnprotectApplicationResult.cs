/*
 * Receives one MgmtApplication under "application", without the protection info string that
 * ProtectApplicationResult also carries.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class UnprotectApplicationResult
    {
        [JsonPropertyName("application")]
        public MgmtApplication Application { get; set; }
    }
}
