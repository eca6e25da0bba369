/*
 * Request body for issuing an impersonalisation token; it identifies the requesting session,
 * application and requester and gives the token's lifetime.
 */
using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class CreateImpersonalisationTokenRequest
	{
		[JsonPropertyName("requesterSessionId")]
		public string RequesterSessionId { get; set; }

		[JsonPropertyName("applicationName")]
		public string ApplicationName { get; set; }

		[JsonPropertyName("requester")]
		public string Requester { get; set; }

		[JsonPropertyName("requesterDisplayName")]
		public string RequesterDisplayName { get; set; }

		/// <summary>
		/// LifeTime is a duration, not an absolute expiry time.
		/// </summary>
		[JsonPropertyName("lifeTime")]
		public TimeSpan LifeTime { get; set; }
	}
}
