namespace TorroNix.Config
{
    internal class JsonConfigPushValue<T>
    {

    }
}
