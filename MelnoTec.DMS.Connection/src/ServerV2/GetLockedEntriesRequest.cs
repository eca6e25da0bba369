/*
 * Request body asking for locked entries, restricted to the entry types in Types.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class GetLockedEntriesRequest
	{
		[JsonPropertyName("types")]
		public FileSystemEntryType Types { get; set; }
	}
}
