namespace TorroNix.FileView.Models
{
    internal class FileViewComparer
    {

    }
}
