namespace TorroNix
{
    internal class GotoPath
    {

    }
}
