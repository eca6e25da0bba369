namespace TorroNix
{
    internal class ResolveLinkResult
    {

    }
}
