/*
 * Request body naming the user, by string id under the key "userId", whose two-factor setup is
 * reset.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ResetTwoFactorAuthRequest
	{
		[JsonPropertyName("userId")]
		public string UserID { get; set; }
	}
}
