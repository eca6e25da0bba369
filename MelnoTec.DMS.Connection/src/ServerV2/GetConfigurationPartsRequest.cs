/*
 * Request body listing the configuration group ids whose parts are requested.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class GetConfigurationPartsRequest
	{
		[JsonPropertyName("groupIds")]
		public string[] GroupIds { get; set; }
	}
}
