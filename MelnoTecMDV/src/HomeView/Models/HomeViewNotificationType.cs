namespace TorroNix.HomeView.Models
{
    /// <summary>
    /// The members take 0, 1 and 2 in this order, so reordering changes their numeric values.
    /// </summary>
    public enum HomeViewNotificationType
    {
        Error,
        Info,
        Warning
    }
}
