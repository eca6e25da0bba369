/// <summary>
/// Identifies where an item came from (a file, a mail on the server); results are matched back to
/// their item by this handle.
/// </summary>
internal abstract class FileHandle
{
}
