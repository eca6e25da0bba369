namespace TorroNix.Config
{
    internal class OfficeConfiguration
    {

    }
}
