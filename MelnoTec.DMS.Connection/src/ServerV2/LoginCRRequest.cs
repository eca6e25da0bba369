/*
 * Request body for a challenge-response login: instead of a user and password it sends a key id, a
 * device id, the challenge bytes and the computed response. It also carries the same API range,
 * client version and URL, API identifier, language and trust-device fields as the password login.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class LoginCRRequest
	{
		[JsonPropertyName("minServerAPI")]
		public uint MinServerAPI { get; set; }

		[JsonPropertyName("maxServerAPI")]
		public uint MaxServerAPI { get; set; }

		[JsonPropertyName("keyId")]
		public string KeyId { get; set; }

		[JsonPropertyName("deviceId")]
		public string DeviceId { get; set; }

		/// <summary>
		/// System.Text.Json writes byte arrays as Base64 strings, so both challenge and response
		/// travel as text.
		/// </summary>
		[JsonPropertyName("challange")]
		public byte[] Challange { get; set; }

		[JsonPropertyName("response")]
		public byte[] Response { get; set; }

		[JsonPropertyName("clientVersion")]
		public string ClientVersion { get; set; }

		[JsonPropertyName("clientServerUrl")]
		public string ClientServerUrl { get; set; }

		[JsonPropertyName("killOther")]
		public bool KillOther { get; set; }

		[JsonPropertyName("APIIdent")]
		public string APIIdent { get; set; }

		[JsonPropertyName("languageSettings")]
		public LanguageSettings LanguageSettings { get; set; }

		[JsonPropertyName("trustDevice")]
		public bool TrustDevice { get; set; }
	}
}
