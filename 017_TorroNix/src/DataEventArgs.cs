namespace TorroNix
{
    internal class DataEventArgs<T>
    {

    }
}
