namespace TorroNix.FileView.Models
{
    internal interface IFileSystemDragDropView
    {

    }
}
