/*
 * Request body that resumes a background job by integer id, passing string arguments that
 * serialize as a JSON object of name/value pairs.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class ResumeBackgroundJobRequest
	{
		[JsonPropertyName("id")]
		public int JobId { get; set; }

		[JsonPropertyName("arguments")]
		public Dictionary<string, string> Arguments { get; set; }
	}
}
