namespace TorroNix.FileView.Models
{
    internal class SearchViewState
    {

    }
}
