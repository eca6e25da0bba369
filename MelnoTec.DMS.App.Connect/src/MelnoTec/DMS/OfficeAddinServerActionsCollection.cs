/*
 * Groups server-pushed Outlook and Office actions under a Uri and a Name, keeping unknown JSON
 * members.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS {
	[JsonObject( MemberSerialization.OptIn )]
	internal class OfficeAddinServerActionsCollection {
		[JsonProperty]
		public string Uri { get; set; }

		[JsonProperty]
		public string Name {
			get; set;
		}

		/// <summary>
		/// In JSON the Outlook actions are read from and written to the key "Actions".
		/// </summary>
		[JsonProperty("Actions")]
		public OutlookActionLinkModel[] OutlookActions { get; set; }

		[JsonProperty]
		public OfficeActionLinkModel[] OfficeActions { get; set; }

		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData { get; set; }
	}
}
