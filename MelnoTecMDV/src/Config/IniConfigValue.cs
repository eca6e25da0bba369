using MelnoTec.Common;

namespace TorroNix.Config
{
    /// <summary>
    /// Config value stored as text under a key of a section of the client's ini file.
    /// </summary>
    internal class IniConfigValue<T> : EditableConfigValue<T>
    {
        private readonly IniConfig m_config;
        private readonly string m_section;
        private readonly string m_key;

        public IniConfigValue(ConfigGroup parent, string name, IniConfig config, string section, string key, T defaultValue = default, IConfigValueConverter<T> valConv = null)
            : base(parent, name, defaultValue, valConv)
        {
            m_config = config;
            m_section = section;
            m_key = key;
        }

        internal override void LoadValue()
        {
            // A key missing from the file keeps the default set before loading.
            var section = m_config.Sections[m_section];
            if (section.HasValue(m_key))
                m_value = m_valConv.FromString(section[m_key].Value, m_value);
        }

        internal override void SaveValue(T value)
        {
            m_config.Sections[m_section][m_key].Value = m_valConv.ToString(value);
        }
    }
}
