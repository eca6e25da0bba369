/*
 * Request body for a system mail: one To address, arrays of Cc and Bcc addresses, a subject, a
 * language and a profile name.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SendSystemMailRequest
	{
		/// <summary>
		/// To is a single string while Cc and Bcc are arrays.
		/// </summary>
		[JsonPropertyName("to")]
		public string MailTo { get; set; }

		[JsonPropertyName("cc")]
		public string[] MailCc { get; set; }

		[JsonPropertyName("bcc")]
		public string[] MailBcc { get; set; }

		[JsonPropertyName("subject")]
		public string MailSubject { get; set; }

		[JsonPropertyName("language")]
		public string Language { get; set; }

		[JsonPropertyName("profile")]
		public string ProfileName { get; set; }
	}
}
