/// <summary>
/// Left, top, right and bottom edges of a native window, as WaitWindow's centering reads them.
/// </summary>
internal struct NativeRect
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}
