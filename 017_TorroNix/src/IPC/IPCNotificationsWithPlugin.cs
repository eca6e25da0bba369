namespace TorroNix.IPC
{
    internal interface IPCNotificationsWithPlugin
    {

    }
}
