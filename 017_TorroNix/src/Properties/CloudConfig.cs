namespace TorroNix.Properties
{
    internal class CloudConfig
    {

    }
}
