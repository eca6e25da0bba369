/*
 * Request body for releasing locks on several entries; it has the acquire request's flags, ids,
 * lock group and custom-entry fields but no lock id or expiry.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ReleaseLockRequest
	{
		[JsonPropertyName("flags")]
		public LockFlags Flags { get; set; }

		[JsonPropertyName("ids")]
		public string[] Ids { get; set; }

		[JsonPropertyName("lockGroup")]
		public string LockGroup { get; set; }

        [JsonPropertyName("customEntry")]
        public bool CustomEntry { get; set; }
    }
}
