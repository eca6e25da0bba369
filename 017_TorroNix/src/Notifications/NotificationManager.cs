namespace TorroNix.Notifications
{
    internal class NotificationManager
    {

    }
}
