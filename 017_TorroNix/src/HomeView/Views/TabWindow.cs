namespace TorroNix.HomeView.Views
{
    internal class TabWindow
    {

    }
}
