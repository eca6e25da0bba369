/*
 * Request body for listing the children of a parent entry, filtered by the entry types given in
 * Types.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class GetChildEntriesRequest
	{
		[JsonPropertyName("parent")]
		public string Parent { get; set; }

		[JsonPropertyName("types")]
		public FileSystemEntryType Types { get; set; }
	}
}
