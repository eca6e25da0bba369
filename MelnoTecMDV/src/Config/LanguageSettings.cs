using Newtonsoft.Json;

namespace TorroNix.Config
{
    /// <summary>
    /// The languages the server pushes to its clients (JSON as the server writes it): the client's
    /// language (empty or auto-select: the local choice decides) and the applications' language.
    /// </summary>
    internal class LanguageSettings
    {
        [JsonProperty("clientLanguage")]
        public string PushedClientLanguage { get; set; }

        [JsonProperty("applicationLanguage")]
        public string ApplicationLanguage { get; set; }

        public override bool Equals(object obj) => obj is LanguageSettings o && o.PushedClientLanguage == PushedClientLanguage && o.ApplicationLanguage == ApplicationLanguage;

        public override int GetHashCode() => (PushedClientLanguage + "|" + ApplicationLanguage).GetHashCode();
    }
}
