namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents the neutral language specifications "[language]-[optional_region]"
    /// </summary>
    public class LanguageSettings
    {
        /// <summary>
        /// The clients default language
        /// </summary>
        public string ClientLanguage { get; set; }
        /// <summary>
        /// The application default language
        /// </summary>
        public string ApplicationLanguage { get; set; }
    }
}
