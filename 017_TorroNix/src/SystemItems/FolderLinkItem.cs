namespace TorroNix.SystemItems
{
    internal class FolderLinkItem
    {

    }
}
