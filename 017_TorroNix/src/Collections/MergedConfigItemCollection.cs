namespace TorroNix.Collections
{
    internal class MergedConfigItemCollection
    {

    }
}
