namespace TorroNix.Collections
{
    internal class ItemPropertyChangedEventArgs
    {

    }
}
