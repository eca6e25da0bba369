/*
 * Request body for creating a folder: the parent entry's string id, the new folder's info and the
 * edit options for the change.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class CreateFolderRequest
	{
        [JsonPropertyName("parent")]
        public string Parent { get; set; }

		[JsonPropertyName("info")]
		public FolderInfo Info { get; set; }

		[JsonPropertyName("options")]
		public FileSystemEditOptions Options { get; set; }
    }
}
