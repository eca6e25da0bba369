namespace TorroNix.FileView.Models
{
    internal class SerializableDictionary<TKey,TValue>
    {

    }
}
