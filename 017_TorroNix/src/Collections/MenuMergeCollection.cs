namespace TorroNix.Collections
{
    internal class MenuMergeCollection
    {

    }
}
