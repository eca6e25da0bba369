namespace TorroNix.Config
{
    /// <summary>
    /// The Office365 entries differ in whether a client certificate or a client secret is used.
    /// </summary>
    public enum AuthType
    {
        Basic,
        Office365ClientCert,
        Office365ClientSecret
    }
}
