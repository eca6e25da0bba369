namespace TorroNix.Properties
{
    internal class PacFavoriteList
    {

    }
}
