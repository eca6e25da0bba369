/*
 * Server reply to a login: the outcome, the server API version, the session and user identity, the
 * server, plugin, client and mail configuration, second-factor information and a token.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class LoginResult
	{
		/// <summary>
		/// Result tells how the login ended; the other fields hold only what the server sent, and
		/// any key missing from the JSON leaves its property null or zero.
		/// </summary>
		[JsonPropertyName("result")]
		public LoginResultType Result { get; set; }

		[JsonPropertyName("serverAPIVersion")]
		public uint ServerAPIVersion { get; set; }

		[JsonPropertyName("sessionId")]
		public string SessionID { get; set; }

		[JsonPropertyName("serverUserId")]
		public string ServerUserID { get; set; }

		[JsonPropertyName("configuration")]
		public ServerConfiguration Configuration { get; set; }

		[JsonPropertyName("pluginConfiguration")]
		public PluginConfiguration[] PluginConfig { get; set; }

		[JsonPropertyName("serverClientName")]
		public string ServerClientName { get; set; }

		[JsonPropertyName("sessionUserName")]
		public string SessionUserName { get; set; }

		[JsonPropertyName("sessionUserDisplayName")]
		public string SessionUserDisplayName { get; set; }

		[JsonPropertyName("clientConfiguration")]
		public string ClientConfiguration { get; set; }

		[JsonPropertyName("mailConfiguration")]
		public MailConfiguration MailConfiguration { get; set; }

		[JsonPropertyName("secondFactorInfo")]
		public SecondFactorInfo SecondFactorInfo { get; set; }

		[JsonPropertyName("token")]
		public string Token { get; set; }
	}
}
