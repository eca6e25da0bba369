/*
 * Holds one record with its audit trail and its values, as exchanged in JSON. The created,
 * modified and archived groups each pair a nullable timestamp with user strings and their display
 * forms, while Properties holds the record's field values. Each ERPEntityProperty can in turn
 * carry an ERPEntity array, so an entity graph nests recursively and deserializing it walks the
 * whole tree. Value-type members such as Id and State fall back to their defaults when their keys
 * are missing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPEntity
    {

        /// <summary>
        /// System.Text.Json reads and writes a byte[] as a Base64 string, so "__privateData" on the
        /// wire is text, not a JSON array of numbers; the class itself does nothing with the bytes.
        /// </summary>
        [JsonPropertyNameAttribute("__privateData")]
        public byte[] __PrivateData { get; set; } = default!;

        [JsonPropertyNameAttribute("id")]
        public int Id { get; set; } = default!;
        
        /// <summary>
        /// The DateTime? timestamps accept JSON null and stay null when the key is missing, whereas
        /// a plain DateTime would reject null.
        /// </summary>
        [JsonPropertyNameAttribute("created")]
        public System.DateTime? Created { get; set; } = default!;
        
        [JsonPropertyNameAttribute("createdBy")]
        public string CreatedBy { get; set; } = default!;
        
        [JsonPropertyNameAttribute("createdByDisplay")]
        public string CreatedByDisplay { get; set; } = default!;
        
        [JsonPropertyNameAttribute("createdOnBehalfOf")]
        public string CreatedOnBehalfOf { get; set; } = default!;
        
        [JsonPropertyNameAttribute("createdOnBehalfOfDisplay")]
        public string CreatedOnBehalfOfDisplay { get; set; } = default!;
        
        [JsonPropertyNameAttribute("extendedInfo")]
        public string ExtendedInfo { get; set; } = default!;
        
        [JsonPropertyNameAttribute("modified")]
        public System.DateTime? Modified { get; set; } = default!;
        
        [JsonPropertyNameAttribute("modifiedBy")]
        public string ModifiedBy { get; set; } = default!;
        
        [JsonPropertyNameAttribute("modifiedByDisplay")]
        public string ModifiedByDisplay { get; set; } = default!;
        
        [JsonPropertyNameAttribute("modifiedOnBehalfOf")]
        public string ModifiedOnBehalfOf { get; set; } = default!;
        
        [JsonPropertyNameAttribute("modifiedOnBehalfOfDisplay")]
        public string ModifiedOnBehalfOfDisplay { get; set; } = default!;
        
        [JsonPropertyNameAttribute("archived")]
        public System.DateTime? Archived { get; set; } = default!;
        
        [JsonPropertyNameAttribute("archivedBy")]
        public string ArchivedBy { get; set; } = default!;
        
        [JsonPropertyNameAttribute("archivedByDisplay")]
        public string ArchivedByDisplay { get; set; } = default!;
        
        [JsonPropertyNameAttribute("archivedOnBehalfOf")]
        public string ArchivedOnBehalfOf { get; set; } = default!;
        
        [JsonPropertyNameAttribute("archivedOnBehalfOfDisplay")]
        public string ArchivedOnBehalfOfDisplay { get; set; } = default!;
        
        [JsonPropertyNameAttribute("expirationDate")]
        public System.DateTime? ExpirationDate { get; set; } = default!;
        
        /// <summary>
        /// State and ReferenceState are enum-typed; no converter attribute is attached here, so
        /// whether they travel as numbers or names depends on the serializer options in use.
        /// </summary>
        [JsonPropertyNameAttribute("state")]
        public EntityState State { get; set; } = default!;
        
        /// <summary>
        /// ActionReference and ReferenceChangeReference are nullable, so an absent reference is
        /// null rather than 0.
        /// </summary>
        [JsonPropertyNameAttribute("actionReference")]
        public int? ActionReference { get; set; } = default!;
        
        [JsonPropertyNameAttribute("referenceState")]
        public EntityRefenceState ReferenceState { get; set; } = default!;
        
        [JsonPropertyNameAttribute("referenceChangeReference")]
        public int? ReferenceChangeReference { get; set; } = default!;
        
        [JsonPropertyNameAttribute("lockedBy")]
        public string LockedBy { get; set; } = default!;
        
        /// <summary>
        /// Properties is null, not empty, when the key is absent; an entity with no properties, or
        /// an empty array, ends the nesting through ERPEntityProperty.Entities at that level.
        /// </summary>
        [JsonPropertyNameAttribute("properties")]
        public ERPEntityProperty[] Properties { get; set; } = default!;
        
    }
}
