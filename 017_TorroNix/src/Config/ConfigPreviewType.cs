namespace TorroNix.Config
{
    public enum ConfigPreviewType
    {
        Both,
        MainFileOnly,
        None,
        PreferAttached
    }
}
