/*
 * Session details sent by the server: the user id, the server, plugin, client and mail
 * configuration, the user's names and server information. It repeats most of LoginResult's fields
 * but has no result, API version, session id, second-factor info or token.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SessionInfoMessage
	{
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

		[JsonPropertyName("serverInformation")]
		public ServerInfomation ServerInfomation { get; set; }
	}
}
