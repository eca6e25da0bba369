namespace TorroNix.SystemItems
{
    /// <summary>
    /// The default value (0) is ActionStructure.
    /// </summary>
    public enum ViewMode
    {
        ActionStructure,
        ContentView,
        ContentViewStructure,
        Explorer,
        TreeView,
        TreeViewStructure
    }
}
