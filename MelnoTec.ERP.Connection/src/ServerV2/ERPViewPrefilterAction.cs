using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Wire form of ERPViewPrefilterAction: the actions a prefilter offers for an entity.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPViewPrefilterAction
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("entity")]
        public ERPEntity Entity { get; set; }
        [JsonPropertyName("filterActions")]
        public ERPViewActions FilterActions { get; set; }
    }
}
