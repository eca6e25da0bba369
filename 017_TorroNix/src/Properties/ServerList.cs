namespace TorroNix.Properties
{
    internal class ServerList
    {

    }
}
