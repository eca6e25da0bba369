namespace TorroNix
{
    internal interface IFileSystemView
    {

    }
}
