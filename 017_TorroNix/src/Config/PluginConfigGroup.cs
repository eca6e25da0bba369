namespace TorroNix.Config
{
    internal class PluginConfigGroup
    {

    }
}
