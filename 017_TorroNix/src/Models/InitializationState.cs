namespace TorroNix.Models
{
    internal enum InitializationState
    {
        NoConnection,
        NoFolderInfo,
        NotConnected,
        Successfull
    }
}
