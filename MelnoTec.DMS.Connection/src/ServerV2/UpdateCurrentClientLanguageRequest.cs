/*
 * Request body that sets the current client's language, given as a string.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class UpdateCurrentClientLanguageRequest
	{
		[JsonPropertyName("currentLanguage")]
		public string CurrentLanguage { get; set; }
	}
}
