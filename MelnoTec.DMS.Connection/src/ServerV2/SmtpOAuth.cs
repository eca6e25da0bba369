/*
 * OAuth settings for SMTP sending: the sender address and display name, and a nested
 * client-credentials object holding tenant id, client id, secret, certificate PEM and private-key
 * PEM.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SmtpOAuth
	{
		[JsonPropertyName("clientCredentials")]
		public SmtpOAuthClientCredentials ClientCredentials { get; set; }

		[JsonPropertyName("senderAddress")]
		public string SenderAddress { get; set; }

		[JsonPropertyName("senderDisplayName")]
		public string SenderDisplayName { get; set; }
	}

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SmtpOAuthClientCredentials
	{
		[JsonPropertyName("tenantId")]
		public string TenantId { get; set; }

		[JsonPropertyName("clientId")]
		public string ClientId { get; set; }

		[JsonPropertyName("clientSecret")]
		public string ClientSecret { get; set; }

		[JsonPropertyName("certPem")]
		public string CertPem { get; set; }

		[JsonPropertyName("privateKeyPem")]
		public string PrivateKeyPem { get; set; }

		/// <summary>
		/// SecretSet is a boolean kept apart from ClientSecret, so its value does not depend on
		/// whether the secret string is filled.
		/// </summary>
		[JsonPropertyName("secretSet")]
		public bool SecretSet { get; set; }
	}
}
