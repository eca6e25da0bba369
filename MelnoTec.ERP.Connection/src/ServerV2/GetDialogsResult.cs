/*
 * Receives MgmtDialog entries under "dialogs"; an absent key leaves the array null.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetDialogsResult
    {
        [JsonPropertyName("dialogs")]
        public MgmtDialog[] Dialogs { get; set; }
    }
}
