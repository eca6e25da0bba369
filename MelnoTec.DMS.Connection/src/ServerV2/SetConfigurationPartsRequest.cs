/*
 * Request body that writes configuration parts together with string configurations keyed by
 * string, serialized as a JSON object.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SetConfigurationPartsRequest
	{
		[JsonPropertyName("parts")]
		public ConfigurationPart[] Parts { get; set; }

		[JsonPropertyName("configurations")]
		public Dictionary<string, string> Configurations { get; set; }
	}
}
