namespace TorroNix.SystemItems
{
    internal class FileLinkItem
    {

    }
}
