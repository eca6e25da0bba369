namespace TorroNix.FileView
{
    public enum PreviewMode
    {
        /// <summary>
        /// Numbered in declaration order; inserting a member renumbers those after it.
        /// </summary>
        Horizontal,
        None,
        Vertical
    }
}
