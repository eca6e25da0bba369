namespace TorroNix.HomeView.Models
{
    internal interface IHomeViewContent
    {

    }
}
