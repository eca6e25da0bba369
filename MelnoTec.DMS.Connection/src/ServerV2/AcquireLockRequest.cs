/*
 * Carries the JSON body of a lock-acquire call: which entries to lock, with what flags, under
 * which lock id and group, plus an optional expiry.
 */
using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class AcquireLockRequest
	{
		[JsonPropertyName("flags")]
		public LockFlags Flags { get; set; }

		[JsonPropertyName("ids")]
		public string[] Ids { get; set; }

		[JsonPropertyName("lockId")]
		public string LockId { get; set; }

		/// <summary>
		/// Nullable, so an unset expiry stays null instead of DateTime.MinValue.
		/// </summary>
		[JsonPropertyName("expires")]
		public DateTime? Expires { get; set; }

		[JsonPropertyName("lockGroup")]
		public string LockGroup { get; set; }

        [JsonPropertyName("customEntry")]
        public bool CustomEntry { get; set; }
    }
}
