/*
 * User view settings stored as JSON, with the pivot configuration under the key "pivot". Any other
 * JSON properties are kept in AdditionalData across a round trip.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using DevExpress.Xpf.PivotGrid;


namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class ViewUserConfiguration
	{
		[JsonProperty("pivot")]
		public PivotConfiguration Pivot { get; set; }



		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData;
	}
}
