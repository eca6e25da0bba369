/*
 * Receives an MgmtApplication under "application"; it is null if the response omits that key.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveApplicationResult
    {
        [JsonPropertyName("application")]
        public MgmtApplication Application { get; set; }
    }
}
