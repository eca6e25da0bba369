namespace TorroNix.Views
{
    internal class PhoneNotificationModel
    {

    }
}
