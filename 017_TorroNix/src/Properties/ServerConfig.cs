namespace TorroNix.Properties
{
    internal class ServerConfig
    {

    }
}
