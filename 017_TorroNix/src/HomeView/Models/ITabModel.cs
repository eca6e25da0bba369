namespace TorroNix.HomeView.Models
{
    internal interface ITabModel
    {

    }
}
