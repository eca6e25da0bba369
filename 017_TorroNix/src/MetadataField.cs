namespace TorroNix
{
    internal class MetadataField
    {

    }
}
