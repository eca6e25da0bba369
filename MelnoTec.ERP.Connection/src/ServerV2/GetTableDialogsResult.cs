/*
 * Receives MgmtDialog entries under "dialogs", the same shape as GetDialogsResult and
 * GetApplicationDialogsResult.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetTableDialogsResult
    {
        [JsonPropertyName("dialogs")]
        public MgmtDialog[] Dialogs { get; set; }
    }
}
