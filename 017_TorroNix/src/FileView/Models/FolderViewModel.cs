namespace TorroNix.FileView.Models
{
    internal class FolderViewModel
    {

    }
}
