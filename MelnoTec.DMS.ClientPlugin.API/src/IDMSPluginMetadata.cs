using System;

namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// 
    /// Public interface to the plugin meta-data
    /// 
    /// </summary>
    public interface IDMSPluginMetadata
    {
        /// <summary>
        /// Internal name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Display name
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Version
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Full path to assembly
        /// </summary>
        string AssemblyPath { get; }

        /// <summary>
        /// Used api version for this plugin
        /// </summary>
        string PluginAPIVersion { get; }
    }
}
