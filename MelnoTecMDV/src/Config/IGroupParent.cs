using System.Collections.Generic;

namespace TorroNix.Config
{
    /// <summary>
    /// Holder of config groups: the config manager or a group.
    /// </summary>
    internal interface IGroupParent
    {
        List<ConfigGroup> Groups { get; }
        GlobalConfigType GlobalConfigType { get; }
    }
}
