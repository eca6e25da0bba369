namespace TorroNix.Config
{
    internal class LinkedCollectionsTreeItem<T,TSource>
    {

    }
}
