namespace TorroNix.HomeView.Models
{
    internal class TabWindowModel
    {

    }
}
