namespace TorroNix.Preview
{
    /// <summary>A preview controller inside another preview (it shows no frame of its own when HideFallbackBorder).</summary>
    internal interface INestedPreviewController
    {
        bool HideFallbackBorder { get; set; }
    }
}
