namespace TorroNix.Config
{
    internal class IniConfigValue<T>
    {

    }
}
