using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.ServerV2
{
    // Requests and results of calls the client makes (see ServerRESTConnection) whose wire types
    // were not shipped with the others; the keys follow the server's camel-case convention.

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class RenameEntryRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("newName")]
        public string NewName { get; set; }
    }

    /// <summary>
    /// GET dms/availableoptions carries nothing; the call only probes whether the server speaks
    /// this API.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetAvailableOptionsRequest
    {
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class GetAvailableOptionsResult
    {
        [JsonPropertyName("options")]
        public string[] Options { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class AdvancedSearchQueryRequest
    {
        [JsonPropertyName("query")]
        public string Query { get; set; }

        [JsonPropertyName("fallthrough")]
        public bool Fallthrough { get; set; }

        [JsonPropertyName("metaSession")]
        public bool MetaSession { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class AdvancedSearchQueryResult
    {
        [JsonPropertyName("data")]
        public AdvancedSearchHits Data { get; set; }
    }

    /// <summary>
    /// The files found, each with its matching versions.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class AdvancedSearchHits
    {
        [JsonPropertyName("hits")]
        public FileQueryResult[] Hits { get; set; }
    }
}
