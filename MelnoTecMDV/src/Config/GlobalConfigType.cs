namespace TorroNix.Config
{
    /// <summary>
    /// Values stay in declaration order: Client 0, ClientOverwrite 1, Server 2.
    /// </summary>
    public enum GlobalConfigType
    {
        Client,
        ClientOverwrite,
        Server
    }
}
