/*
 * Reply to one request: result type, numeric code, message text, unsigned call id, a payload type
 * name and the payload itself.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class RequestResultMessage
	{
		[JsonPropertyName("type")]
		public RequestResultType Type { get; set; }

		[JsonPropertyName("code")]
		public int Code { get; set; }

		[JsonPropertyName("message")]
		public string Message { get; set; }

		[JsonPropertyName("callId")]
		public uint CallId { get; set; }

		[JsonPropertyName("resultType")]
		public string ResultType { get; set; }

		/// <summary>
		/// Declared as object, so System.Text.Json with default settings reads it back as a
		/// JsonElement that still needs converting.
		/// </summary>
		[JsonPropertyName("result")]
		public object Result { get; set; }
	}
}
