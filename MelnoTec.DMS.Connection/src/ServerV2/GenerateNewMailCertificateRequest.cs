/*
 * Request body naming an SMTP configuration, as a string, for which a new mail certificate is
 * requested.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class GenerateNewMailCertificateRequest
	{
		[JsonPropertyName("smtpConfiguration")]
		public string SmtpConfiguration { get; set; }
	}
}
