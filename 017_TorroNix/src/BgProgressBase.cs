namespace TorroNix
{
    internal abstract class BgProgressBase
    {

    }
}
