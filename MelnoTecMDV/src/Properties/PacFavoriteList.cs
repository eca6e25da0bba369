using System;
using System.Collections.Generic;

namespace TorroNix.Properties
{
    /// <summary>
    /// A local PAC archive the user opened, as the user settings keep it.
    /// </summary>
    [Serializable]
    public class PacFavorite
    {
        public string Project { get; set; }
        public string File { get; set; }
        public List<string> ConnectionIds { get; set; } = new List<string>();
    }

    [Serializable]
    public class PacFavoriteList : List<PacFavorite> { }
}
