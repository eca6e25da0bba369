/*
 * Request body carrying the full language settings object to update.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class UpdateLanguagesRequest
	{
		[JsonPropertyName("languageSettings")]
		public LanguageSettings LanguageSettings { get; set; }
	}
}
