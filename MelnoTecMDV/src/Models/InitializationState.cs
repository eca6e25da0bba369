namespace TorroNix.Models
{
    public enum InitializationState
    {
        NoConnection,
        NoFolderInfo,
        NotConnected,
        Successfull
    }
}
