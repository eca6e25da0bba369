namespace TorroNix.HomeView.Models
{
    internal class AppWindowTabModel
    {

    }
}
