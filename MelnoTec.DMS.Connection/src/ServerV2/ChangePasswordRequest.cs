/*
 * Request body for a password change that also carries the login handshake fields: the accepted
 * server API range, client version and URL, API identifier, language settings, optional
 * challenge-response data to save and a trust-device flag.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ChangePasswordRequest
	{
		/// <summary>
		/// MinServerAPI and MaxServerAPI are unsigned bounds of the API range the client accepts.
		/// </summary>
		[JsonPropertyName("minServerAPI")]
		public uint MinServerAPI { get; set; }

		[JsonPropertyName("maxServerAPI")]
		public uint MaxServerAPI { get; set; }

		[JsonPropertyName("user")]
		public string User { get; set; }

		[JsonPropertyName("oldPassword")]
		public string OldPassword { get; set; }

		[JsonPropertyName("newPassword")]
		public string NewPassword { get; set; }

		[JsonPropertyName("clientVersion")]
		public string ClientVersion { get; set; }

		[JsonPropertyName("clientServerUrl")]
		public string ClientServerUrl { get; set; }

		[JsonPropertyName("APIIdent")]
		public string APIIdent { get; set; }

		[JsonPropertyName("languageSettings")]
		public LanguageSettings LanguageSettings { get; set; }

		/// <summary>
		/// SaveCR and TrustDevice use the same types and JSON keys as the LoginRequest fields of
		/// the same names.
		/// </summary>
		[JsonPropertyName("saveCR")]
		public ChallengeResponseData SaveCR { get; set;}

		[JsonPropertyName("trustDevice")]
		public bool TrustDevice { get; set; }

	}
}
