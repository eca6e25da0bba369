/*
 * Phone settings read from JSON with Newtonsoft.Json, with snake_case keys mapped to the
 * properties. Keys that match no property are collected in AdditionalData, so they are written
 * back when the object is serialized again.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System.Collections.Generic;

    using MelnoTec.ERP.Connection;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class PhoneConfig
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("info_expression")]
        public string InfoExpression { get; set; }

        [JsonProperty("allow_create")]
        public bool AllowCreate { get; set; }

        [JsonProperty("create_phone_field")]
        public string CreatePhoneField { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalData;
    }
}
