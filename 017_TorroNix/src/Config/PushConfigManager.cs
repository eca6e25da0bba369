namespace TorroNix.Config
{
    internal class PushConfigManager
    {

    }
}
