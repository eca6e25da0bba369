namespace TorroNix.Config
{
    internal interface IModelSource<T>
    {

    }
}
