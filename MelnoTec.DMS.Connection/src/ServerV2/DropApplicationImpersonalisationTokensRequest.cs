/*
 * Request body naming the application whose impersonalisation tokens are to be dropped.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class DropApplicationImpersonalisationTokensRequest
	{
		[JsonPropertyName("applicationName")]
		public string ApplicationName { get; set; }
	}
}
