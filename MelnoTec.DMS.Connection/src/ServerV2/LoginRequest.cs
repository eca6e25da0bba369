/*
 * Request body for a password login, carrying credentials, the accepted server API range, client
 * version and URL, and options to end other sessions, create the user, save challenge-response
 * data and trust the device.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class LoginRequest
	{
		[JsonPropertyName("minServerAPI")]
		public uint MinServerAPI { get; set; }

		[JsonPropertyName("maxServerAPI")]
		public uint MaxServerAPI { get; set; }

		[JsonPropertyName("user")]
		public string User { get; set; }

		[JsonPropertyName("password")]
		public string Password { get; set; }

		[JsonPropertyName("clientVersion")]
		public string ClientVersion { get; set; }

		[JsonPropertyName("clientServerUrl")]
		public string ClientServerUrl { get; set; }

		/// <summary>
		/// KillOther, CreateUser and TrustDevice are plain booleans, so each is false unless the
		/// caller sets it.
		/// </summary>
		[JsonPropertyName("killOther")]
		public bool KillOther { get; set; }

		[JsonPropertyName("createUser")]
		public bool CreateUser { get; set; }

		[JsonPropertyName("saveCR")]
		public ChallengeResponseData SaveCR { get; set;}

		[JsonPropertyName("APIIdent")]
		public string APIIdent { get; set; }

		[JsonPropertyName("languageSettings")]
		public LanguageSettings LanguageSettings { get; set; }

		[JsonPropertyName("systemUserName")]
		public string SystemUserName { get; set; }

		[JsonPropertyName("trustDevice")]
		public bool TrustDevice { get; set; }
	}
}
