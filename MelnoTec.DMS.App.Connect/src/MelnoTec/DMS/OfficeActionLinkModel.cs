/*
 * Describes one Office action link as JSON. With opt-in serialization, only members marked with
 * JsonProperty are written. Unknown incoming members are kept in AdditionalData, so they survive a
 * read-write round trip.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS {
	[JsonObject( MemberSerialization.OptIn )]
	internal class OfficeActionLinkModel {

	    /// <summary>
	    /// FieldData starts as an empty dictionary, so entries can be added without a null check.
	    /// </summary>
	    public OfficeActionLinkModel() {
            FieldData = new Dictionary<string, string>();
	    }

	    [JsonProperty]
		public string Name { get; set; }

		[JsonProperty]
		public string PlugInName { get; set; }

		[JsonProperty]
		public string ActionLink { get; set; }

        [JsonProperty]
		public string FileName { get; set; }

		[JsonProperty]
		public Dictionary<string, string> FieldData { get; set; }

	    [JsonProperty]
	    public bool CreateCheckout { get; set; }

		[JsonProperty]
		public OfficeApplication Application { get; set; }

		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData { get; set; }
	}
}
