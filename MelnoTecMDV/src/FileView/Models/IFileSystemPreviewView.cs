namespace TorroNix.FileView.Models
{
    /// <summary>A file view with a preview area whose place the toolbar can change.</summary>
    internal interface IFileSystemPreviewView
    {
        bool PreviewAvailable { get; }

        PreviewMode PreviewWindowMode { get; set; }
    }
}
