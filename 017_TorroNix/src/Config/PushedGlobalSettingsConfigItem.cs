namespace TorroNix.Config
{
    internal class PushedGlobalSettingsConfigItem
    {

    }
}
