namespace TorroNix.FileView.Models
{
    internal enum PreviewMode
    {
        Horizontal,
        None,
        Vertical
    }
}
