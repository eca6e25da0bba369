namespace TorroNix.Properties
{
    internal class WindowFavoriteList
    {

    }
}
