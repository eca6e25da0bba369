namespace TorroNix.Config
{
    internal enum GlobalConfigType
    {
        Client,
        ClientOverwrite,
        Server
    }
}
