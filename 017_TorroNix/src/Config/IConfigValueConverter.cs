namespace TorroNix.Config
{
    internal interface IConfigValueConverter<T>
    {

    }
}
