namespace TorroNix.SystemItems
{
    internal abstract class FileSystemEntryItem
    {

    }
}
