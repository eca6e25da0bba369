namespace TorroNix.Config
{
    /// <summary>
    /// The Order values differ from the declared values (Both is 0, PreferAttached 3).
    /// </summary>
    public enum ConfigPreviewType
    {
        [Order(1)] Both,
        [Order(2)] MainFileOnly,
        [Order(3)] None,
        [Order(0)] PreferAttached
    }
}
