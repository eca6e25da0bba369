namespace TorroNix.Config
{
    internal enum ConfigPreviewType
    {
        Both,
        MainFileOnly,
        None,
        PreferAttached
    }
}
