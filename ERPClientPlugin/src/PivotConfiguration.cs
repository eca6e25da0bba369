/*
 * JSON model for a list of pivot views, each with an id, a name, an availability string and a
 * saved pivot state.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class PivotConfiguration
    {
        [JsonProperty("views")]
        public List<PivotViewConfiguration> Views { get; set; } = new List<PivotViewConfiguration>();

        /// <summary>
        /// Collects JSON keys that match no property, so they survive a read-and-write round trip.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData;
    }

    public class PivotViewConfiguration
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("available")]
        public string Available { get; set; }

        [JsonProperty("configuration")]
        public Pivot.Models.PivotState Configuration { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData;
    }
}
