using System.Collections.Generic;
using MelnoTec.Common;

/// <summary>
/// Stores all internal nodes for XmlConfig-Trees
/// </summary>
internal sealed class ConfigCache
{
    /// <summary>
    /// Keys are lower-cased full file paths, as written by LinkedXmlSection.ResolveNode.
    /// </summary>
    private Dictionary<string, XmlConfig> configs;

    /// <summary>Creates an empty ConfigCache.</summary>
    public ConfigCache()
    {
        SetConfigs(new Dictionary<string, XmlConfig>());
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so callers add and look up configs directly in it.
    /// </summary>
    public Dictionary<string, XmlConfig> GetConfigs()
    {
        return configs;
    }

    private void SetConfigs(Dictionary<string, XmlConfig> value)
    {
        configs = value;
    }
}
