/*
 * Request body that identifies one saved challenge-response entry by its key id.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class DropChallengeResponseRequest
	{
		[JsonPropertyName("keyId")]
		public string KeyId { get; set; }
	}
}
