namespace TorroNix.SystemItems
{
    internal class FolderItem
    {

    }
}
