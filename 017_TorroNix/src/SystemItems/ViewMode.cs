namespace TorroNix.SystemItems
{
    internal enum ViewMode
    {
        ActionStructure,
        ContentView,
        ContentViewStructure,
        Explorer,
        TreeView,
        TreeViewStructure
    }
}
