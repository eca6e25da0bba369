namespace TorroNix.HomeView.Models
{
    internal interface IMenuItemModel
    {

    }
}
