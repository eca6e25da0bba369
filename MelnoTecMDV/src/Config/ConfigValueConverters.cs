using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.Common;
using Newtonsoft.Json;

namespace TorroNix.Config
{
    /// <summary>The pushed languages stored as their JSON; unreadable text gives the default.</summary>
    internal class LanguageSettingsValueConverter : IConfigValueConverter<LanguageSettings>
    {
        public bool Equal(LanguageSettings a, LanguageSettings b) => Equals(a, b);
        public LanguageSettings FromString(string value, LanguageSettings defaultValue)
        {
            // Null or whitespace, the JSON text "null" and unreadable JSON all give the default; a
            // parse error is only logged.
            try { return string.IsNullOrWhiteSpace(value) ? defaultValue : JsonConvert.DeserializeObject<LanguageSettings>(value) ?? defaultValue; }
            catch (Exception ex) { Logging.WriteException(ex); return defaultValue; }
        }
        public string ToString(LanguageSettings value) => value == null ? null : JsonConvert.SerializeObject(value);
        /// <summary>
        /// A deep copy by a JSON round trip; null stays null.
        /// </summary>
        public LanguageSettings Clone(LanguageSettings value) => FromString(ToString(value), null);
    }

    /// <summary>The extensions to open rather than preview, stored as "doc;docx;...".</summary>
    internal class PreferOpenValueConverter : IConfigValueConverter<ObservableCollection<string>>
    {
        /// <summary>
        /// Compares the joined text, so order counts and an empty list differs from null ("" vs
        /// null).
        /// </summary>
        public bool Equal(ObservableCollection<string> a, ObservableCollection<string> b) => ToString(a) == ToString(b);
        public ObservableCollection<string> FromString(string value, ObservableCollection<string> defaultValue)
            => value == null ? defaultValue : new ObservableCollection<string>(value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()));
        public string ToString(ObservableCollection<string> value) => value == null ? null : string.Join(";", value);
        public ObservableCollection<string> Clone(ObservableCollection<string> value) => value == null ? null : new ObservableCollection<string>(value);
    }

    /// <summary>The preview mode stored by name (numbers are read too); unknown text gives the default.</summary>
    internal class PreviewTypeValueConverter : IConfigValueConverter<ConfigPreviewType>
    {
        public bool Equal(ConfigPreviewType a, ConfigPreviewType b) => a == b;
        /// <summary>
        /// TryParse ignores case and also accepts numbers, e.g. "none" or "2" gives None; IsDefined
        /// rejects numbers outside the members, such as "7".
        /// </summary>
        public ConfigPreviewType FromString(string value, ConfigPreviewType defaultValue)
            => Enum.TryParse(value, true, out ConfigPreviewType v) && Enum.IsDefined(typeof(ConfigPreviewType), v) ? v : defaultValue;
        public string ToString(ConfigPreviewType value) => value.ToString();
        public ConfigPreviewType Clone(ConfigPreviewType value) => value;
    }
}
