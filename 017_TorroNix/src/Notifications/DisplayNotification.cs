namespace TorroNix.Notifications
{
    internal class DisplayNotification
    {

    }
}
