/*
 * Holds the add-in's settings as JSON: locally configured Outlook and Office actions,
 * server-pushed action collections and user options. Unrecognised members are kept in
 * AdditionalData.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS {
	[JsonObject(MemberSerialization.OptIn)]
	internal class OfficeAddinConfiguration {

		[JsonProperty]
		public bool SaveAsMsg { get; set; }

		[JsonProperty]
		public string Language { get; set; }

		/// <summary>
		/// In JSON this property is named "LocallyConfiguredActions", not by its C# name.
		/// </summary>
		[JsonProperty("LocallyConfiguredActions")]
		public OutlookActionLinkModel[] LocallyConfiguredOutlookActions { get; set; }

		[JsonProperty]
		public OfficeActionLinkModel[] LocallyConfiguredOfficeActions { get; set; }

		[JsonProperty]
		public OfficeAddinServerActionsCollection[] PushedActions { get; set; }

		[JsonProperty]
		public string[] UserConfiguredOptions { get; set; }

		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData { get; set; }
	}
}
