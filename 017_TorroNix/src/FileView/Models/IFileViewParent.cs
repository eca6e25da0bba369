namespace TorroNix.FileView.Models
{
    internal interface IFileViewParent
    {

    }
}
