namespace TorroNix.FileView.Models
{
    internal class FileViewModel
    {

    }
}
