namespace TorroNix.HomeView.Models
{
    internal class MenuItemModel
    {

    }
}
