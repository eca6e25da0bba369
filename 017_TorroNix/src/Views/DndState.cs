namespace TorroNix.Views
{
    public enum DndState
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
