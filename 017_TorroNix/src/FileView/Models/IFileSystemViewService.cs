namespace TorroNix.FileView.Models
{
    internal interface IFileSystemViewService
    {

    }
}
