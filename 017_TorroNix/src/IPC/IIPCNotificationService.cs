namespace TorroNix.IPC
{
    internal interface IIPCNotificationService
    {

    }
}
