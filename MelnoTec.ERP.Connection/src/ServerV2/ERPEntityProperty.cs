/*
 * One named value of an ERPEntity, with its storage type, view actions, visibility flags and
 * optional nested entities, all bound from JSON by the attribute names.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPEntityProperty
    {

        [JsonPropertyNameAttribute("fieldName")]
        public string FieldName { get; set; } = default!;

        /// <summary>
        /// Value is a string whatever Type says, so turning it into a number or date is left to the
        /// code that reads it.
        /// </summary>
        [JsonPropertyNameAttribute("value")]
        public string Value { get; set; } = default!;
        
        [JsonPropertyNameAttribute("type")]
        public ERPStorageType Type { get; set; } = default!;
        
        [JsonPropertyNameAttribute("viewActions")]
        public ERPViewActions ViewActions { get; set; } = default!;
        
        [JsonPropertyNameAttribute("isHidden")]
        public bool IsHidden { get; set; } = default!;
        
        [JsonPropertyNameAttribute("isReadOnly")]
        public bool IsReadOnly { get; set; } = default!;
        
        /// <summary>
        /// Entities lets a property contain further ERPEntity objects, which makes the two classes
        /// mutually recursive in JSON.
        /// </summary>
        [JsonPropertyNameAttribute("entities")]
        public ERPEntity[] Entities { get; set; } = default!;
        
        [JsonPropertyNameAttribute("containsRefEntities")]
        public bool ContainsRefEntities { get; set; } = default!;
        
        /// <summary>
        /// Options binds only from a JSON object with string values, and stays null when the key is
        /// absent.
        /// </summary>
        [JsonPropertyNameAttribute("options")]
        public System.Collections.Generic.Dictionary<string, string> Options { get; set; } = default!;
        
    }
}
