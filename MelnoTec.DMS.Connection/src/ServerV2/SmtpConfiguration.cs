/*
 * One SMTP setup: a display name and a name, a preset flag, and nested server, user, OAuth and
 * S/MIME certificate parts. Each nested part is its own object and stays null when its key is
 * absent from the JSON.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SmtpConfiguration
	{
		[JsonPropertyName("displayName")]
		public string DisplayName { get; set; }

		[JsonPropertyName("name")]
		public string Name { get; set; }

		[JsonPropertyName("isPreset")]
		public bool IsPreset { get; set; }

		[JsonPropertyName("server")]
		public SmtpServer Server { get; set; }

		[JsonPropertyName("user")]
		public SmtpUser User { get; set; }

		[JsonPropertyName("oauth")]
		public SmtpOAuth OAuth { get; set; }

		[JsonPropertyName("smime")]
		public SMIMECertificate SMime { get; set; }
	}
}
