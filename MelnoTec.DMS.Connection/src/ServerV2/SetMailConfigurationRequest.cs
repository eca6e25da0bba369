/*
 * Request body carrying the single MailConfiguration object to set.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SetMailConfigurationRequest
	{
		[JsonPropertyName("configuration")]
		public MailConfiguration Configuration { get; set; }
	}
}
