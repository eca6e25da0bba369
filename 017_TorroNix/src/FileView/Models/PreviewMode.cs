namespace TorroNix.FileView.Models
{
    public enum PreviewMode
    {
        Horizontal,
        None,
        Vertical
    }
}
