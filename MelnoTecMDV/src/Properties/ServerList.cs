using System;
using System.Collections.Generic;

namespace TorroNix.Properties
{
    /// <summary>
    /// A named list type, so the server configurations serialise as one settings value.
    /// </summary>
    [Serializable]
    public class ServerList : List<ServerConfig> { }
}
