using System.Linq;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a configuration setting, gotten from server configuration
    /// </summary>
    public class PluginConfiguration
    {
        /// <summary>
        /// Related plugin name, use only to get configuration
        /// </summary>
        public string PlugIn { get; set; }
        /// <summary>
        /// Key from configuration
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Related value
        /// </summary>
        public string Value { get; set; }
    }
}
