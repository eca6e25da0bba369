/*
 * Message pairing a notification with the integer id of the background job it belongs to.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class JobNotificationMessage
	{
		[JsonPropertyName("jobId")]
		public int JobId { get; set; }

		[JsonPropertyName("notification")]
		public Notification Notification { get; set; }
	}
}
