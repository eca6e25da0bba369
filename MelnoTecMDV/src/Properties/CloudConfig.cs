using System;
using System.Collections.Generic;

namespace TorroNix.Properties
{
    /// <summary>
    /// A cloud connection the user added, as the user settings keep it.
    /// </summary>
    [Serializable]
    public class CloudConfig
    {
        public string Name { get; set; }
        public string ClientId { get; set; }
        public bool AutoConnect { get; set; }
        public bool ShowNotifications { get; set; }
        public bool DoPhoneLookup { get; set; }
        public List<string> ConnectionIds { get; set; } = new List<string>();
    }
}
