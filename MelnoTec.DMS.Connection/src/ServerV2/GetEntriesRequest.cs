/*
 * Request body listing the ids of the entries to fetch in one call.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class GetEntriesRequest
	{
		[JsonPropertyName("ids")]
		public string[] Ids { get; set; }
	}
}
