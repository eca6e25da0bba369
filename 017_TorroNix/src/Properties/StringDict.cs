namespace TorroNix.Properties
{
    internal class StringDict
    {

    }
}
