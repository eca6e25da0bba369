/*
 * Maps an import check result: a version number, a can-import flag, a contains-data flag, three
 * text fields and an ImportError made of an ImportErrorType and a map of string parameters.
 */
using System.Reflection;
using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ImportError
    {
        [JsonPropertyName("type")]
        public ImportErrorType Type { get; set; }

        /// <summary>
        /// Dictionary is written out in full here because this file does not import
        /// System.Collections.Generic.
        /// </summary>
        [JsonPropertyName("params")]
        public System.Collections.Generic.Dictionary<string, string> Params { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ValidateImportVersionResult
    {
        [JsonPropertyName("version")]
        public int Version { get; set; }

        /// <summary>
        /// CanImport and Error are separate fields, and nothing in this class ties a false flag to
        /// a non-null error.
        /// </summary>
        [JsonPropertyName("canImport")]
        public bool CanImport { get; set; }

        [JsonPropertyName("containsData")]
        public bool ContainsData { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("changeLog")]
        public string ChangeLog { get; set; }

        [JsonPropertyName("copyright")]
        public string Copyright { get; set; }

        [JsonPropertyName("error")]
        public ImportError Error { get; set; }
    }
}
