using System;
using System.Collections.Generic;

namespace TorroNix.Properties
{
    /// <summary>
    /// A window the user keeps as a favourite (reopened at start): the connection, the plug-in that
    /// restores it (none for the client's own windows) and what that plug-in needs to restore it.
    /// </summary>
    [Serializable]
    public class WindowFavorite
    {
        public string ConnectionId { get; set; }
        public string Title { get; set; }
        public string PluginName { get; set; }
        public string RestoreId { get; set; }
        public string RestoreParam { get; set; }
    }

    [Serializable]
    public class WindowFavoriteList : List<WindowFavorite> { }
}
