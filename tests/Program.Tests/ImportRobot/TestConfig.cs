using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// Settings held in memory, for the jobs' code that takes an IConfig (the program's own
    /// XmlConfig stops at a hidden string).
    /// </summary>
    internal sealed class TestConfig : IConfig
    {
        readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        readonly Dictionary<string, TestConfig> sections = new Dictionary<string, TestConfig>();

        /// <summary>
        /// The indexer can only be set; it fills the settings for a test. Reads go through
        /// GetStringSetting and GetIntSetting.
        /// </summary>
        public string this[string name]
        {
            set { settings[name] = value; }
        }

        public TestConfig With(string section, TestConfig config)
        {
            sections[section] = config;
            return this;
        }

        /// <summary>
        /// Defaults are ignored, so a missing setting reads as null or as the default that the
        /// caller passes.
        /// </summary>
        public void SetDefaultSettings(IEnumerable<ConfigDefaultSetting> defSettings) { }
        public bool HasSetting(string name) { return settings.ContainsKey(name); }
        public bool HasSection(string name) { return sections.ContainsKey(name); }
        public string GetStringSetting(string name) { return settings.TryGetValue(name, out var v) ? v : null; }
        /// <summary>
        /// int.Parse throws a FormatException for a value that is not a number.
        /// </summary>
        public int GetIntSetting(string name, int def) { return settings.TryGetValue(name, out var v) ? int.Parse(v) : def; }
        public void SaveStringSetting(string name, string value) { settings[name] = value; }
        public void SaveIntSetting(string name, int value) { settings[name] = value.ToString(); }
        /// <summary>
        /// List settings are always empty.
        /// </summary>
        public IConfig[] GetListSetting(string section, string name) { return new IConfig[0]; }
        public void PerformConfigUpdate() { }
        /// <summary>
        /// An unknown section gives null, not an empty config.
        /// </summary>
        public IConfig GetSection(string group) { return sections.TryGetValue(group, out var s) ? s : null; }
    }
}
