namespace TorroNix.Properties
{
    internal class CloudList
    {

    }
}
