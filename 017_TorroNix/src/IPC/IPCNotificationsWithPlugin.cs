namespace TorroNix.IPC
{
    public interface IPCNotificationsWithPlugin
    {

    }
}
