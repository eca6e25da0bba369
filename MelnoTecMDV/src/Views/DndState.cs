namespace TorroNix.Views
{
    /// <summary>What a drop would do, as flags (DnDStatus combines them).</summary>
    [System.Flags]
    public enum DndState
    {
        Add = 1,
        Copy = 2,
        CreateArchive = 4,
        CreateVersion = 8,
        File = 16,
        Files = 32,
        Folder = 64,
        Folders = 128,
        Link = 256,
        Update = 512
    }
}
