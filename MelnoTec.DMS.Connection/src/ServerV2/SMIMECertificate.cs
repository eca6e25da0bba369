/*
 * S/MIME certificate data held as PEM text, with flags that say whether the certificate and the
 * private key are set, plus the thumbprint, subject and an optional expiry.
 */
using System;
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	internal class SMIMECertificate
	{
		[JsonPropertyName("certPem")]
		public string CertPem { get; set; }

		/// <summary>
		/// The property is CertKeyPemSet but its JSON key is certPemSet.
		/// </summary>
		[JsonPropertyName("certPemSet")]
		public bool CertKeyPemSet { get; set; }

		[JsonPropertyName("privateKeyPem")]
		public string PrivateKeyPem { get; set; }

		[JsonPropertyName("privateKeyPemSet")]
		public bool PrivateKeyPemSet { get; set; }

		[JsonPropertyName("thumbprint")]
		public string Thumbprint { get; set; }

		[JsonPropertyName("subject")]
		public string Subject { get; set; }

		[JsonPropertyName("notAfter")]
		public DateTime? NotAfter { get; set; }
	}
}
