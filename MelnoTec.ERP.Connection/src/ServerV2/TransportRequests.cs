using MelnoTec.DMS;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class UpdateDialogFieldConfigRequest
    {
        [JsonPropertyName("reference")]
        public int Reference { get; set; }
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("entity")]
        public ERPEntity Entity { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class GetMailTemplateRequest
    {
        [JsonPropertyName("reference")]
        public int Reference { get; set; }
        [JsonPropertyName("fieldName")]
        public string FieldName { get; set; }
        [JsonPropertyName("entity")]
        public ERPEntity Entity { get; set; }
    }

    /// <summary>
    /// A shared lock unless Exclusive is set; released by ReleaseNamedLockRequest.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class AcquireNamedLockRequest
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// False unless set, so a request that leaves it alone asks for a shared lock.
        /// </summary>
        [JsonPropertyName("exclusive")]
        public bool Exclusive { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class GetJobNotificationsRequest
    {
        /// <summary>
        /// Null unless set; default serializer options then write null rather than an empty array.
        /// </summary>
        [JsonPropertyName("jobIds")]
        public int[] JobIds { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class GetJobNotificationsResult
    {
        [JsonPropertyName("notifications")]
        public Notification[] Notifications { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class IsExportModuleSupportedRequest
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class IsExportModuleSupportedResult
    {
        [JsonPropertyName("supported")]
        public bool Supported { get; set; }
    }

    /// <summary>
    /// Reply of every call whose body is a file: the data stream.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class StreamResult : StreamingResultBase, IStreamResult
    {
    }

    /// <summary>
    /// An export package checked against a range of versions; the package is the body.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    class CheckImportPackageRequest : IStreamRequest
    {
        /// <summary>
        /// These values go through APIHeaderValue, not JSON; JsonIgnore keeps them out of any
        /// serialized body.
        /// </summary>
        [APIHeaderValue("exportId")]
        [JsonIgnore]
        public string ExportID { get; set; }

        [APIHeaderValue("minVersion")]
        [JsonIgnore]
        public int MinVersion { get; set; }

        [APIHeaderValue("maxVersion")]
        [JsonIgnore]
        public int MaxVersion { get; set; }

        [JsonIgnore]
        public System.IO.Stream Data { get; set; }
    }

    [System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    class CheckImportResult
    {
        [JsonPropertyName("version")]
        public int Version { get; set; }
        [JsonPropertyName("canImport")]
        public bool CanImport { get; set; }
        [JsonPropertyName("message")]
        public string Message { get; set; }
        [JsonPropertyName("applicationId")]
        public int? ApplicationId { get; set; }
        [JsonPropertyName("needsRootDir")]
        public bool NeedsRootDir { get; set; }
    }

    [System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    class CheckImportPackageResult
    {
        /// <summary>
        /// Null when the JSON omits results, so an empty array cannot be assumed.
        /// </summary>
        [JsonPropertyName("results")]
        public CheckImportResult[] Results { get; set; }
    }

    /// <summary>
    /// Several export packages of one export id imported at once; the body holds them one after
    /// another, each with a header and a footer.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    class ImportPackagesRequest : IStreamRequest
    {
        /// <summary>
        /// Version is a single header for all packages in the body.
        /// </summary>
        [APIHeaderValue("exportId")]
        [JsonIgnore]
        public string ExportID { get; set; }

        [APIHeaderValue("version")]
        [JsonIgnore]
        public int Version { get; set; }

        [APIHeaderValue("withData")]
        [JsonIgnore]
        public bool WithData { get; set; }

        [JsonIgnore]
        public System.IO.Stream Data { get; set; }
    }
}
