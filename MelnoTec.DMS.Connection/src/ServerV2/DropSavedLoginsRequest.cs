/*
 * Request body listing saved logins, each given as a full SavedLoginInfo object rather than an id.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class DropSavedLoginsRequest
	{
		[JsonPropertyName("logins")]
		public SavedLoginInfo[] Logins { get; set; }
	}
}
