/*
 * Request body naming one background job to cancel; JobId goes over the wire under the key "id".
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class CancelBackgroundJobRequest
	{
		[JsonPropertyName("id")]
		public int JobId { get; set; }
	}
}
