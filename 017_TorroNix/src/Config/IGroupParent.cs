namespace TorroNix.Config
{
    internal interface IGroupParent
    {

    }
}
