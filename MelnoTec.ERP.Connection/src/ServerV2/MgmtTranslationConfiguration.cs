using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Container for translation file metadata of a mapping table.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtTranslationConfiguration
    {
        /// <summary>
        /// Null when the server sends no translations; each entry describes one language file.
        /// </summary>
        [JsonPropertyName("translations")]
        public MgmtTranslation[] Translations { get; set; }

        /// <summary>
        /// Stored as a plain string and not checked against the Language values of the entries.
        /// </summary>
        [JsonPropertyName("defaultLanguage")]
        public string DefaultLanguage { get; set; }
    }

    /// <summary>
    /// Represents translation file metadata for a single language.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtTranslation
    {
        /// <summary>
        /// A single language whose file is identified by FileId.
        /// </summary>
        [JsonPropertyName("language")]
        public string Language { get; set; }

        /// <summary>
        /// Refers to the stored file, while FileName holds its display or download name.
        /// </summary>
        [JsonPropertyName("fileId")]
        public string FileId { get; set; }

        [JsonPropertyName("fileName")]
        public string FileName { get; set; }

        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }
    }
}
