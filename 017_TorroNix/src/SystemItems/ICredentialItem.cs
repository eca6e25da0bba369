namespace TorroNix.SystemItems
{
    internal interface ICredentialItem
    {

    }
}
