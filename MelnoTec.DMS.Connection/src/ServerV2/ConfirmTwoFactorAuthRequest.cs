/*
 * Request body with the second-factor code, sent as a string under the key "code".
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ConfirmTwoFactorAuthRequest
	{
		[JsonPropertyName("code")]
		public string Code { get; set; }
	}
}
