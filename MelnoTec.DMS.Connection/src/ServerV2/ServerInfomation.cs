using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	/// <summary>
	/// Every field is a plain string and may be null if the server leaves it out.
	/// </summary>
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ServerInfomation
	{
		[JsonPropertyName("serverVersion")]
		public string ServerVersion { get; set; }

		[JsonPropertyName("copyright")]
		public string Copyright { get; set; }

		[JsonPropertyName("company")]
		public string Company { get; set; }
	}
}
