namespace TorroNix.Config
{
    internal enum AuthType
    {
        Basic,
        Office365ClientCert,
        Office365ClientSecret
    }
}
