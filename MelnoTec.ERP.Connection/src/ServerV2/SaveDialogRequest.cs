/*
 * Sends one MgmtDialog object under "dialog", mirrored by SaveDialogResult.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SaveDialogRequest
    {
        [JsonPropertyName("dialog")]
        public MgmtDialog Dialog { get; set; }
    }
}
