namespace TorroNix.FileView.Models
{
    public class SerializableDictionary<TKey,TValue>
    {

    }
}
