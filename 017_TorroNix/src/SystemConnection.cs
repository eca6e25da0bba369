namespace TorroNix
{
    internal class SystemConnection
    {

    }
}
