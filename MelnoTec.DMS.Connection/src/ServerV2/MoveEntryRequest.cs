/*
 * Request body that moves an entry, by id, under a new parent, can give it a new name, and applies
 * the given edit options.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class MoveEntryRequest
	{
		[JsonPropertyName("id")]
		public string Id { get; set; }

		[JsonPropertyName("newParent")]
		public string NewParent { get; set; }

		[JsonPropertyName("newName")]
		public string NewName { get; set; }

		[JsonPropertyName("options")]
		public FileSystemEditOptions Options { get; set; }
	}
}
