/*
 * Plain data classes whose property names are mapped by System.Text.Json attributes to camelCase
 * JSON keys. SendRequestRequest and GetDetailViewRequest are outgoing bodies carrying an update ID
 * and the client version. GetUriResult, SendRequestResult and GetDetailViewResult are incoming
 * replies, each starting with a result enum followed by reply-specific fields.
 */
namespace MelnoTec.DMS.Connection.CloudServerV2 {
    [System.Reflection.Obfuscation(Feature="renaming", ApplyToMembers=true)]
    internal class GetUriResult 
    {
        /// <summary>
        /// With default System.Text.Json options, an enum is read and written as its number; a
        /// string name in the JSON needs an enum converter in the serializer options.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("result")]
        public GetUriResultType Result { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("uri")]
        public string Uri { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public string Name { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class SendRequestResult 
    {
        [System.Text.Json.Serialization.JsonPropertyName("result")]
        public SendRequestResultType Result { get; set; }
        /// <summary>
        /// The attribute binds the JSON key errorMessage to Errormessage, so renaming the property
        /// leaves the wire format unchanged.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("errorMessage")]
        public string Errormessage { get; set; }
    }

    [System.Reflection.Obfuscation(Feature="renaming", ApplyToMembers=true)]
    internal class GetDetailViewResult 
    {
        [System.Text.Json.Serialization.JsonPropertyName("result")]
        public GetDetailViewResultType Result { get; set; }
        /// <summary>
        /// The version arrives as a raw string; nothing here parses or compares it.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("minClientVersion")]
        public string MinClientVersion { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("errorMessage")]
        public string Errormessage { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("detailView")]
        public string DetailView { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("detailViewSignature")]
        public string DetailViewSignature { get; set; }
        /// <summary>
        /// A JSON array of strings; one signature string in CheckTemplateSignature goes with the
        /// whole array.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("checkTemplate")]
        public string[] CheckTemplate { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("checkTemplateSignature")]
        public string CheckTemplateSignature { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("processTemplate")]
        public string[] ProcessTemplate { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("processTemplateSignature")]
        public string ProcessTemplateSignature { get; set; }
    }

    [System.Reflection.Obfuscation(Feature="renaming", ApplyToMembers=true)]
    internal class SendRequestRequest 
    {
        /// <summary>
        /// Holds JSON text inside a string, so it is serialized as one escaped string value rather
        /// than as a nested object.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("jsonRequest")]
        public string JsonRequest { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("clientVersion")]
        public string ClientVersion { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("hash")]
        public string Hash { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("updateId")]
        public string UpdateID { get; set; }
    }

    [System.Reflection.Obfuscation(Feature="renaming", ApplyToMembers=true)]
    internal class GetDetailViewRequest 
    {
        /// <summary>
        /// The key is updateId while the property is UpdateID, so the attribute is needed.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("updateId")]
        public string UpdateID { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("clientVersion")]
        public string ClientVersion { get; set; }
    }
}
