namespace TorroNix.Views
{
    internal enum DndState
    {
        Add,
        Copy,
        CreateArchive,
        CreateVersion,
        File,
        Files,
        Folder,
        Folders,
        Link,
        Update
    }
}
