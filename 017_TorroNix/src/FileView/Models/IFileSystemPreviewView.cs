namespace TorroNix.FileView.Models
{
    internal interface IFileSystemPreviewView
    {

    }
}
