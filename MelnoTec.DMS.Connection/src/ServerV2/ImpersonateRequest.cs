/*
 * Request body that presents an impersonalisation token together with the name of the application
 * using it.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ImpersonateRequest
	{
		[JsonPropertyName("token")]
		public string Token { get; set; }

		[JsonPropertyName("applicationName")]
		public string ApplicationName { get; set; }
	}
}
