namespace TorroNix.SystemItems
{
    internal class FilePreviewItem
    {

    }
}
