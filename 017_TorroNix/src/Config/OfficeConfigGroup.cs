namespace TorroNix.Config
{
    internal class OfficeConfigGroup
    {

    }
}
