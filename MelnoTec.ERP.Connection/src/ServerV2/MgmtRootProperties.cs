using System.Text.Json.Serialization;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Represents the root-level properties of an ERP application.
    /// Contains scan templates, extended configuration, credential rules, user configuration, and menu items.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    class MgmtRootProperties
    {
        /// <summary>
        /// Gets or sets the change state of the application.
        /// </summary>
        [JsonPropertyName("state")]
        public MgmtChangeState State { get; set; }

        /// <summary>
        /// Gets or sets the list of scan templates configured for this application.
        /// </summary>
        [JsonPropertyName("scanTemplates")]
        public string[] ScanTemplates { get; set; }

        /// <summary>
        /// Gets or sets the extended JSON configuration for application-specific settings.
        /// </summary>
        [JsonPropertyName("extendedConfiguration")]
        public string ExtendedConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the credential rules of this application.
        /// </summary>
        [JsonPropertyName("credRules")]
        public ERPCredRule[] CredRules { get; set; }

        /// <summary>
        /// Gets or sets the user-specific configuration JSON string.
        /// </summary>
        [JsonPropertyName("userConfiguration")]
        public string UserConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the menu items configured for this application.
        /// </summary>
        [JsonPropertyName("menu")]
        public ERPMenu[] Menu { get; set; }
    }
}
