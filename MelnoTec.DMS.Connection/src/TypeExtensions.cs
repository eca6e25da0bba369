/*
 * Adds a case-insensitive permission check on a connection configuration and a conversion of edit
 * options to their int value, and defines plain holders for configuration parts.
 */
using System;
using MelnoTec.DMS.Connection.Types;
using System.Linq;

namespace MelnoTec.DMS.Connection
{
    public static class TypeExtensions
    {
        public static bool HasPermission(this ConnectionConfiguration conf, string permission)
        {
            // A null configuration or null permission list counts as no permission; a null
            // permission argument with a non-empty list throws on Equals.
            if (conf == null || conf.Permissions == null) return false;
            foreach (var p in conf.Permissions)
            {
                if (permission.Equals(p, StringComparison.InvariantCultureIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>
        /// Read once for the type, so ToValue does not enumerate the enum on each call.
        /// </summary>
        static FileSystemEditOptions[] m_flagValues = (FileSystemEditOptions[])Enum.GetValues(typeof(FileSystemEditOptions));

        public static int ToValue(this FileSystemEditOptions from)
        {
            int val = 0;
            foreach (var f in m_flagValues)
            {
                // Keeps only the bits that are set in some declared member; if the members were 1
                // and 4, an input of 7 would give 5, since bit 2 is dropped.
                val |= ((int)f) & ((int)from);
            }
            return val;
        }
    }

    public class ConfigurationPart
    {
        public string GroupId { get; set; }
        public ConfigurationPartConfig[] Configs { get; set; }
    }

    public class ConfigurationPartConfig
    {
        public int Position { get; set; }
        public string DisplayName { get; set; }
        public string[] CredentialIds { get; set; }
        public string JsonString { get; set; }
    }
}
