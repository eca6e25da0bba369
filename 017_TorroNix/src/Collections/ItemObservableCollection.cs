namespace TorroNix.Collections
{
    internal class ItemObservableCollection<T>
    {

    }
}
