/*
 * Request body listing impersonalisation tokens by their string values, several per call.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class DropImpersonalisationTokensRequest
	{
		[JsonPropertyName("tokens")]
		public string[] Tokens { get; set; }
	}
}
