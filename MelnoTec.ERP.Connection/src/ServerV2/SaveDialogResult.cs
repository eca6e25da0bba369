/*
 * Receives one MgmtDialog under "dialog"; it is null when the key is absent.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveDialogResult
    {
        [JsonPropertyName("dialog")]
        public MgmtDialog Dialog { get; set; }
    }
}
