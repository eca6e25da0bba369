namespace TorroNix.HomeView.Models
{
    internal enum HomeViewNotificationType
    {
        Error,
        Info,
        Warning
    }
}
