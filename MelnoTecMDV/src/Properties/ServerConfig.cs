using System;
using System.Collections.Generic;

namespace TorroNix.Properties
{
    /// <summary>
    /// A server connection the user added, as the user settings keep it.
    /// </summary>
    [Serializable]
    public class ServerConfig
    {
        public string Name { get; set; }
        public string Uri { get; set; }
        public bool AutoConnect { get; set; }
        public bool ShowNotifications { get; set; }
        public bool DoPhoneLookup { get; set; }
        /// <summary>The server's connection ids seen so far (also recognises it when found again on the network).</summary>
        public List<string> ConnectionIds { get; set; } = new List<string>();
        /// <summary>0: added by the user; 1: found on the network and not yet used; 2: found on the network and connected once.</summary>
        public int AutoDiscoveryState { get; set; }
    }
}
