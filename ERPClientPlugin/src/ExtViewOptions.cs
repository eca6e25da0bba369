/*
 * Holds view options read with Newtonsoft.Json: autoexpand_groups maps to AutoexpandGroups, and
 * all other properties are kept in AdditionalData.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class ExtViewOptions
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData;

        [JsonProperty("autoexpand_groups")]
        public bool AutoexpandGroups { get; set; }

        public ExtViewOptions Clone()
        {
            ExtViewOptions options = (ExtViewOptions)this.MemberwiseClone();

            // Each JSON token is deep-cloned, so edits to the copy do not reach the original; a
            // null dictionary stays null.
            options.AdditionalData = AdditionalData?.ToDictionary(pair => pair.Key, pair => pair.Value?.DeepClone());

            return options;
        }
    }
}
