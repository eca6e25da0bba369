namespace TorroNix.SystemItems
{
    internal class FileGroupItem
    {

    }
}
