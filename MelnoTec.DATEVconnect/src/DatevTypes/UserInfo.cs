using System.Text.Json.Serialization;

namespace MelnoTec.DATEVconnect.DatevTypes
{
    /// <summary>
    /// User data from the identity provider's user info response.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// Vor- und Nachname
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Vorname
        /// </summary>
        [JsonPropertyName("given_name")]
        public string GivenName { get; set; }
        /// <summary>
        /// Nachname
        /// </summary>
        [JsonPropertyName("family_name")]
        public string FamilyName { get; set; }
        /// <summary>
        /// Technischer Name, entspricht Berater- und Anwendernummer
        /// </summary>
        [JsonPropertyName("sub")]
        public string Sub { get; set; }
    }
}
