namespace TorroNix.FileView.Models
{
    internal class SearchViewModel
    {

    }
}
